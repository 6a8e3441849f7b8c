/*
 * Adds a main and a second stream profile reference to each camera and a flag on live-view rules,
 * then fills the references from existing profile rows. Up changes the schema first and runs the
 * data fill last, because the UPDATE needs the new columns and its values must satisfy the new
 * foreign keys. Down undoes each step, turning the profile-to-camera key back to restrict delete.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ProtectorNet.Db.MainDatabaseContext))]
    [Migration("20240114014907_CameraPrimarySecondaryProfile")]
    public partial class CameraPrimarySecondaryProfile : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The key is dropped here and recreated below so it can switch to cascade delete,
            // which makes deleting a camera remove its profiles.
            migrationBuilder.DropForeignKey(
                name: "FK_CameraProfile_Cameras_CameraId",
                table: "CameraProfile");

            // A default of false leaves every existing rule on the main stream.
            migrationBuilder.AddColumn<bool>(
                name: "UseSecondaryProfile",
                table: "LiveCameraRules",
                type: "bit",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<int>(
                name: "PrimaryProfileId",
                table: "Cameras",
                type: "int",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "SecondaryProfileId",
                table: "Cameras",
                type: "int",
                nullable: true);

            // The index is unique with a NOT NULL filter, so a profile can be the main profile of
            // at most one camera while any number of cameras hold NULL.
            migrationBuilder.CreateIndex(
                name: "IX_Cameras_PrimaryProfileId",
                table: "Cameras",
                column: "PrimaryProfileId",
                unique: true,
                filter: "[PrimaryProfileId] IS NOT NULL");

            migrationBuilder.CreateIndex(
                name: "IX_Cameras_SecondaryProfileId",
                table: "Cameras",
                column: "SecondaryProfileId",
                unique: true,
                filter: "[SecondaryProfileId] IS NOT NULL");

            migrationBuilder.AddForeignKey(
                name: "FK_CameraProfile_Cameras_CameraId",
                table: "CameraProfile",
                column: "CameraId",
                principalTable: "Cameras",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);

            // No delete action is given, so EF Core's default NoAction applies, and a profile
            // still named here cannot be deleted while referenced.
            migrationBuilder.AddForeignKey(
                name: "FK_Cameras_CameraProfile_PrimaryProfileId",
                table: "Cameras",
                column: "PrimaryProfileId",
                principalTable: "CameraProfile",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_Cameras_CameraProfile_SecondaryProfileId",
                table: "Cameras",
                column: "SecondaryProfileId",
                principalTable: "CameraProfile",
                principalColumn: "Id");

            // Enabled H264 profiles of the same camera are ranked by height, then frame rate, both
            // descending. The main profile takes the first row and the second profile takes the
            // next row through OFFSET 1. For example, profiles at 1080p/30, 720p/25 and 720p/15
            // give main 1080p/30 and second 720p/25. One profile leaves the second NULL, and none
            // leaves both NULL. A profile with no encoder row drops out because its enc.Codec is
            // NULL. Only LocalCamera rows are filled.
            migrationBuilder.Sql(@"UPDATE Cameras
	            SET 
		            PrimaryProfileId = 
		            (SELECT TOP 1 p.Id FROM 
			            CameraProfile p 
			            LEFT JOIN CameraVideoEncoderConfiguration enc ON enc.Id = p.VideoEncoderConfigurationId
		            WHERE p.Enable = 1 AND enc.Codec = 'H264' AND p.CameraId = Cameras.Id ORDER BY enc.ResolutionHeight DESC, enc.FrameRateLimit DESC),
		            SecondaryProfileId = 
		            (SELECT p.Id FROM 
			            CameraProfile p 
			            LEFT JOIN CameraVideoEncoderConfiguration enc ON enc.Id = p.VideoEncoderConfigurationId
		            WHERE p.Enable = 1 AND enc.Codec = 'H264' AND p.CameraId = Cameras.Id ORDER BY enc.ResolutionHeight DESC, enc.FrameRateLimit DESC OFFSET 1 ROWS FETCH NEXT 1 ROWS ONLY)
	            WHERE
		            Discriminator = 'LocalCamera'");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Keys and indexes are removed before the columns, since SQL Server will not drop a
            // column they still use.
            migrationBuilder.DropForeignKey(
                name: "FK_CameraProfile_Cameras_CameraId",
                table: "CameraProfile");

            migrationBuilder.DropForeignKey(
                name: "FK_Cameras_CameraProfile_PrimaryProfileId",
                table: "Cameras");

            migrationBuilder.DropForeignKey(
                name: "FK_Cameras_CameraProfile_SecondaryProfileId",
                table: "Cameras");

            migrationBuilder.DropIndex(
                name: "IX_Cameras_PrimaryProfileId",
                table: "Cameras");

            migrationBuilder.DropIndex(
                name: "IX_Cameras_SecondaryProfileId",
                table: "Cameras");

            migrationBuilder.DropColumn(
                name: "UseSecondaryProfile",
                table: "LiveCameraRules");

            // Rolling back discards the chosen profile ids, and running Up again recomputes them.
            migrationBuilder.DropColumn(
                name: "PrimaryProfileId",
                table: "Cameras");

            migrationBuilder.DropColumn(
                name: "SecondaryProfileId",
                table: "Cameras");

            // Restores the key with restrict delete, so a camera that still has profiles can no
            // longer be deleted directly.
            migrationBuilder.AddForeignKey(
                name: "FK_CameraProfile_Cameras_CameraId",
                table: "CameraProfile",
                column: "CameraId",
                principalTable: "Cameras",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }
    }
}
