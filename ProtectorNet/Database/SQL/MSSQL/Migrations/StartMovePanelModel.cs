/*
 * Replaces the HardwarePanels link to the PanelModels lookup table with a PanelModel text column,
 * filling that column from the lookup table before the table is dropped. Along the way it also
 * removes a foreign key, an index and two columns from StoredNotifications. The order matters: the
 * new column must exist and be filled before PanelModelId and PanelModels are removed.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20200702191114_Start Move Panel Model")]
    public partial class StartMovePanelModel : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Added as nullable first so existing rows can take it before any value has been
            // copied in.
            migrationBuilder.AddColumn<string>(
                name: "PanelModel",
                table: "HardwarePanels",
                nullable: true);

            // Each update gives one model string to panels whose model row carries either the
            // current name or an older VAX name, so both names end up as the same text; the false
            // argument keeps the statement inside the migration transaction.
            migrationBuilder.Sql("Update HardwarePanels set PanelModel = 'POE-ODM-X' WHERE PanelModelId = (SELECT Id FROM PanelModels WHERE Name = 'POE-ODM-X' OR Name = 'VAX-1D')", false);
            migrationBuilder.Sql("Update HardwarePanels set PanelModel = 'POE-ODM-M' WHERE PanelModelId = (SELECT Id FROM PanelModels WHERE Name = 'POE-ODM-M' OR Name = 'VAX-1D-REX')", false);
            migrationBuilder.Sql("Update HardwarePanels set PanelModel = 'POE-TDM' WHERE PanelModelId = (SELECT Id FROM PanelModels WHERE Name = 'POE-TDM' OR Name = 'VAX-2D')", false);
            // VAX-2D-REX gets its own statement but still maps to POE-TDM, the same text as
            // VAX-2D.
            migrationBuilder.Sql("Update HardwarePanels set PanelModel = 'POE-TDM' WHERE PanelModelId = (SELECT Id FROM PanelModels WHERE Name = 'VAX-2D-REX')", false);
            migrationBuilder.Sql("Update HardwarePanels set PanelModel = 'POE-Aperio-2D' WHERE PanelModelId = (SELECT Id FROM PanelModels WHERE Name = 'POE-Aperio-2D' OR Name = 'VAX-APERIO-2')", false);
            migrationBuilder.Sql("Update HardwarePanels set PanelModel = 'POE-Aperio-4D' WHERE PanelModelId = (SELECT Id FROM PanelModels WHERE Name = 'POE-Aperio-4D' OR Name = 'VAX-APERIO-4')", false);
            migrationBuilder.Sql("Update HardwarePanels set PanelModel = 'POE-Aperio-8D' WHERE PanelModelId = (SELECT Id FROM PanelModels WHERE Name = 'POE-Aperio-8D' OR Name = 'VAX-APERIO-8')", false);
            migrationBuilder.Sql("Update HardwarePanels set PanelModel = 'POE-Elevator-64' WHERE PanelModelId = (SELECT Id FROM PanelModels WHERE Name = 'POE-Elevator-64' OR Name = 'VAX-ELV-STR')", false);
            migrationBuilder.Sql("Update HardwarePanels set PanelModel = 'POE-IO-64' WHERE PanelModelId = (SELECT Id FROM PanelModels WHERE Name = 'POE-IO-64' OR Name = 'VAX-IO-STR')", false);
            migrationBuilder.Sql("Update HardwarePanels set PanelModel = 'PRS-Door-Master' WHERE PanelModelId = (SELECT Id FROM PanelModels WHERE Name = 'PRS-Door-Master' OR Name = 'VAX-MDK-Master')", false);
            migrationBuilder.Sql("Update HardwarePanels set PanelModel = 'PRS-IO-Master' WHERE PanelModelId = (SELECT Id FROM PanelModels WHERE Name = 'PRS-IO-Master' OR Name = 'VAX-IO-STR-2')", false);
            migrationBuilder.Sql("Update HardwarePanels set PanelModel = 'PRS-Door-Master-OSDP' WHERE PanelModelId = (SELECT Id FROM PanelModels WHERE Name = 'PRS-Door-Master-OSDP' OR Name = 'VAX-MDK-Master-OSDP')", false);

            // Every panel must hold a value by now, because SQL Server refuses to make a column
            // non-null while any row still holds NULL.
            migrationBuilder.AlterColumn<string>(
                name: "PanelModel",
                table: "HardwarePanels",
                nullable: false);

            // This key references PanelModels, so it has to go before that table is dropped.
            migrationBuilder.DropForeignKey(
                name: "FK_HardwarePanels_dbo.PanelModels_PanelModelId",
                table: "HardwarePanels");

            migrationBuilder.DropForeignKey(
                name: "FK_StoredNotifications_AlertAcknowledgements_AlertAcknowledgementTempId",
                table: "StoredNotifications");

            // Safe to drop only after the updates above have read the model names.
            migrationBuilder.DropTable(
                name: "PanelModels");

            // The index covers the two StoredNotifications columns dropped below, so it must be
            // removed before them.
            migrationBuilder.DropIndex(
                name: "IX_StoredNotifications_AlertAcknowledgementAlertNotificationId_AlertAcknowledgementAdministratorId",
                table: "StoredNotifications");

            // Removed before PanelModelId itself, because SQL Server will not drop a column that
            // an index still uses.
            migrationBuilder.DropIndex(
                name: "IX_HardwarePanels_PanelModelId",
                table: "HardwarePanels");

            migrationBuilder.DropColumn(
                name: "AlertAcknowledgementAdministratorId",
                table: "StoredNotifications");

            migrationBuilder.DropColumn(
                name: "AlertAcknowledgementAlertNotificationId",
                table: "StoredNotifications");

            // Dropped last, since every update above reads this column.
            migrationBuilder.DropColumn(
                name: "PanelModelId",
                table: "HardwarePanels");
        }
    }
}
