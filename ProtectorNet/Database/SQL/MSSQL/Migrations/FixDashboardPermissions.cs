/*
 * Rewrites rows of the Privileges table with raw SQL statements that run in order during the
 * migration. For each of three dashboard permissions, two INSERT ... SELECT statements copy its
 * rows under two new permission IDs, and a DELETE then removes the source rows. Nothing else in
 * the schema is touched.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations {
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20240314151602_FixDashboardPermissions")]
    public partial class FixDashboardPermissions : Migration {
        protected override void Up(MigrationBuilder migrationBuilder) {
            // Every column except PermissionId is copied unchanged, so each allow or deny grant
            // keeps its administrator, group, partition, actor and priority. For example, three
            // Add_Dashboards rows yield three Add_Global_Dashboards rows here and three
            // Add_Admin_Dashboards rows on the next line. If no source rows exist, nothing is
            // inserted.
            migrationBuilder.Sql("INSERT INTO Privileges (PermissionId,Allow,AdministratorId,SecurityGroupId,PartitionId,ActorType,ActorId,Priority) SELECT 'Add_Global_Dashboards',Allow,AdministratorId,SecurityGroupId,PartitionId,ActorType,ActorId,Priority FROM Privileges WHERE PermissionId = 'Add_Dashboards'");
            migrationBuilder.Sql("INSERT INTO Privileges (PermissionId,Allow,AdministratorId,SecurityGroupId,PartitionId,ActorType,ActorId,Priority) SELECT 'Add_Admin_Dashboards',Allow,AdministratorId,SecurityGroupId,PartitionId,ActorType,ActorId,Priority FROM Privileges WHERE PermissionId = 'Add_Dashboards'");
            // This must run after both inserts, because they select from these rows; deleting
            // first would leave the new permissions with no grants.
            migrationBuilder.Sql("DELETE FROM Privileges WHERE PermissionId = 'Add_Dashboards'");
            migrationBuilder.Sql("INSERT INTO Privileges (PermissionId,Allow,AdministratorId,SecurityGroupId,PartitionId,ActorType,ActorId,Priority) SELECT 'Edit_Global_Dashboards',Allow,AdministratorId,SecurityGroupId,PartitionId,ActorType,ActorId,Priority FROM Privileges WHERE PermissionId = 'Edit_Dashboards'");
            migrationBuilder.Sql("INSERT INTO Privileges (PermissionId,Allow,AdministratorId,SecurityGroupId,PartitionId,ActorType,ActorId,Priority) SELECT 'Edit_Admin_Dashboards',Allow,AdministratorId,SecurityGroupId,PartitionId,ActorType,ActorId,Priority FROM Privileges WHERE PermissionId = 'Edit_Dashboards'");
            migrationBuilder.Sql("DELETE FROM Privileges WHERE PermissionId = 'Edit_Dashboards'");
            migrationBuilder.Sql("INSERT INTO Privileges (PermissionId,Allow,AdministratorId,SecurityGroupId,PartitionId,ActorType,ActorId,Priority) SELECT 'Delete_Global_Dashboards',Allow,AdministratorId,SecurityGroupId,PartitionId,ActorType,ActorId,Priority FROM Privileges WHERE PermissionId = 'Delete_Dashboards'");
            migrationBuilder.Sql("INSERT INTO Privileges (PermissionId,Allow,AdministratorId,SecurityGroupId,PartitionId,ActorType,ActorId,Priority) SELECT 'Delete_Admin_Dashboards',Allow,AdministratorId,SecurityGroupId,PartitionId,ActorType,ActorId,Priority FROM Privileges WHERE PermissionId = 'Delete_Dashboards'");
            migrationBuilder.Sql("DELETE FROM Privileges WHERE PermissionId = 'Delete_Dashboards'");
        }

        /// <summary>
        /// Rolling back keeps the split rows and does not recreate the deleted ones.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder) {

        }
    }
}
