/*
 * Schema step that adds a nullable token column to camera profiles and then copies each value over
 * from the related video source configuration; the copy depends on the column already existing, so
 * the two steps run in that order within Up.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20230418184702_CameraProfile_AddVideoSourceToken")]
    public partial class CameraProfile_AddVideoSourceToken : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing rows need no default value.
            migrationBuilder.AddColumn<string>(
                name: "VideoSourceToken",
                table: "CameraProfile",
                type: "nvarchar(max)",
                nullable: true);

            // The subquery is matched per row through VideoSourceConfigurationId; a profile with
            // no matching configuration gets null.
            migrationBuilder.Sql("UPDATE CameraProfile SET VideoSourceToken = " +
                "(SELECT SourceToken FROM CameraVideoSourceConfiguration WHERE Id = VideoSourceConfigurationId)");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping discards the copied tokens; running Up again rebuilds them from the
            // configuration table.
            migrationBuilder.DropColumn(
                name: "VideoSourceToken",
                table: "CameraProfile");
        }
    }
}
