/*
 * An EF Core migration that, when applied, runs raw SQL to swap two exact color values in
 * NotificationStyles for new ones; rows with other colors stay unchanged.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations {
    [DbContext(typeof(ProtectorNet.Db.MainDatabaseContext))]
    [Migration("20230111175115_UpdateStyleColors")]
    public partial class UpdateStyleColors : Migration {
        protected override void Up(MigrationBuilder migrationBuilder) {
            // A row changes only if its Color equals this exact string, so a value that differs in
            // case or spelling is left as it is.
            migrationBuilder.Sql("UPDATE NotificationStyles SET Color = '#dd3a3a' WHERE Color = '#e20202'");
            migrationBuilder.Sql("UPDATE NotificationStyles SET Color = '#5ace5a' WHERE Color = '#008106'");
        }

        protected override void Down(MigrationBuilder migrationBuilder) {
        }
    }
}
