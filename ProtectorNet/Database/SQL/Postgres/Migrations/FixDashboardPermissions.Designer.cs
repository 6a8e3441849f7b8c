using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.Postgres.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20240314154130_FixDashboardPermissions")]
    public partial class FixDashboardPermissions : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.Sql(@"INSERT INTO ""Privileges"" (""PermissionId"",""Allow"",""AdministratorId"",""SecurityGroupId"",""PartitionId"",""ActorType"",""ActorId"",""Priority"") SELECT 'Add_Global_Dashboards',""Allow"",""AdministratorId"",""SecurityGroupId"",""PartitionId"",""ActorType"",""ActorId"",""Priority"" FROM ""Privileges"" WHERE ""PermissionId"" = 'Add_Dashboards'", false);
            migrationBuilder.Sql(@"INSERT INTO ""Privileges"" (""PermissionId"",""Allow"",""AdministratorId"",""SecurityGroupId"",""PartitionId"",""ActorType"",""ActorId"",""Priority"") SELECT 'Add_Admin_Dashboards',""Allow"",""AdministratorId"",""SecurityGroupId"",""PartitionId"",""ActorType"",""ActorId"",""Priority"" FROM ""Privileges"" WHERE ""PermissionId"" = 'Add_Dashboards'", false);
            migrationBuilder.Sql(@"DELETE FROM ""Privileges"" WHERE ""PermissionId"" = 'Add_Dashboards'", false);
            migrationBuilder.Sql(@"INSERT INTO ""Privileges"" (""PermissionId"",""Allow"",""AdministratorId"",""SecurityGroupId"",""PartitionId"",""ActorType"",""ActorId"",""Priority"") SELECT 'Edit_Global_Dashboards',""Allow"",""AdministratorId"",""SecurityGroupId"",""PartitionId"",""ActorType"",""ActorId"",""Priority"" FROM ""Privileges"" WHERE ""PermissionId"" = 'Edit_Dashboards'", false);
            migrationBuilder.Sql(@"INSERT INTO ""Privileges"" (""PermissionId"",""Allow"",""AdministratorId"",""SecurityGroupId"",""PartitionId"",""ActorType"",""ActorId"",""Priority"") SELECT 'Edit_Admin_Dashboards',""Allow"",""AdministratorId"",""SecurityGroupId"",""PartitionId"",""ActorType"",""ActorId"",""Priority"" FROM ""Privileges"" WHERE ""PermissionId"" = 'Edit_Dashboards'", false);
            migrationBuilder.Sql(@"DELETE FROM ""Privileges"" WHERE ""PermissionId"" = 'Edit_Dashboards'", false);
            migrationBuilder.Sql(@"INSERT INTO ""Privileges"" (""PermissionId"",""Allow"",""AdministratorId"",""SecurityGroupId"",""PartitionId"",""ActorType"",""ActorId"",""Priority"") SELECT 'Delete_Global_Dashboards',""Allow"",""AdministratorId"",""SecurityGroupId"",""PartitionId"",""ActorType"",""ActorId"",""Priority"" FROM ""Privileges"" WHERE ""PermissionId"" = 'Delete_Dashboards'", false);
            migrationBuilder.Sql(@"INSERT INTO ""Privileges"" (""PermissionId"",""Allow"",""AdministratorId"",""SecurityGroupId"",""PartitionId"",""ActorType"",""ActorId"",""Priority"") SELECT 'Delete_Admin_Dashboards',""Allow"",""AdministratorId"",""SecurityGroupId"",""PartitionId"",""ActorType"",""ActorId"",""Priority"" FROM ""Privileges"" WHERE ""PermissionId"" = 'Delete_Dashboards'", false);
            migrationBuilder.Sql(@"DELETE FROM ""Privileges"" WHERE ""PermissionId"" = 'Delete_Dashboards'", false);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
