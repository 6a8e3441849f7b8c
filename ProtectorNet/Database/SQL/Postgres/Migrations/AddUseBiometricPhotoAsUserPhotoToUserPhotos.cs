/*
 * Adds a non-null boolean IsProfilePhoto column to the credentials table when applied, and drops
 * it on rollback, so Up and Down must stay mirror images.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ProtectorNet.Database.SQL.Postgres.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ProtectorNet.Db.MainDatabaseContext))]
    [Migration("20251106202030_AddUseBiometricPhotoAsUserPhotoToUserPhotos")]
    public partial class AddUseBiometricPhotoAsUserPhotoToUserPhotos : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The false default fills every existing row, so the column can be non-nullable
            // without a separate backfill step.
            migrationBuilder.AddColumn<bool>(
                name: "IsProfilePhoto",
                table: "SupremaCredentials",
                type: "boolean",
                nullable: false,
                defaultValue: false);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards every flag set since Up ran.
            migrationBuilder.DropColumn(
                name: "IsProfilePhoto",
                table: "SupremaCredentials");
        }
    }
}
