/*
 * Adds a required IsProfilePhoto bit column to the credentials table on upgrade and drops it on
 * rollback, so Up and Down must stay exact mirrors.
 */
#nullable disable

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ProtectorNet.Db.MainDatabaseContext))]
    [Migration("20251009135717_AddUseBiometricPhotoAsUserPhotoToUserPhotos")]
    public partial class AddUseBiometricPhotoAsUserPhotoToUserPhotos : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The false default fills every existing row, which SQL Server needs before it accepts
            // a non-nullable column on a table that already holds data.
            migrationBuilder.AddColumn<bool>(
                name: "IsProfilePhoto",
                table: "SupremaCredentials",
                type: "bit",
                nullable: false,
                defaultValue: false);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards every stored flag, and reapplying Up resets them all to
            // false.
            migrationBuilder.DropColumn(
                name: "IsProfilePhoto",
                table: "SupremaCredentials");
        }
    }
}
