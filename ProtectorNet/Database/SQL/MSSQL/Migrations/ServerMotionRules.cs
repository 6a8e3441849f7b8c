/*
 * Schema migration that EF Core applies to a SQL Server database. Up first adds a required integer
 * setting to camera profiles. It then relaxes four existing rule columns to allow NULL and adds
 * new nullable rule columns plus a discriminator. Next it creates a notification table keyed
 * one-to-one on stored notifications, and it ends by indexing the rules and linking them to camera
 * profiles. The steps run in the order written, so each column exists before the index and foreign
 * keys that depend on it.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20230929020239_ServerMotionRules")]
    public partial class ServerMotionRules : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Because the column is NOT NULL, existing camera profile rows are filled with 1 so
            // the change succeeds on a populated table, and inserts that omit the column also
            // receive 1.
            migrationBuilder.AddColumn<int>(
                name: "MotionEngine",
                table: "CameraProfile",
                type: "int",
                nullable: false,
                defaultValue: 1);

            // The four AlterColumn calls keep the int type and only drop NOT NULL, so stored
            // values survive. oldClrType and oldType record the previous shape of each column.
            migrationBuilder.AlterColumn<int>(
                name: "MinCount",
                table: "CameraCellMotionDetectorRule",
                type: "int",
                nullable: true,
                oldClrType: typeof(int),
                oldType: "int");

            migrationBuilder.AlterColumn<int>(
                name: "AnalyticsId",
                table: "CameraCellMotionDetectorRule",
                type: "int",
                nullable: true,
                oldClrType: typeof(int),
                oldType: "int");

            migrationBuilder.AlterColumn<int>(
                name: "AlarmOnDelay",
                table: "CameraCellMotionDetectorRule",
                type: "int",
                nullable: true,
                oldClrType: typeof(int),
                oldType: "int");

            migrationBuilder.AlterColumn<int>(
                name: "AlarmOffDelay",
                table: "CameraCellMotionDetectorRule",
                type: "int",
                nullable: true,
                oldClrType: typeof(int),
                oldType: "int");

            // Nullable so that existing rules need no profile. This column becomes the foreign key
            // created at the end of Up.
            migrationBuilder.AddColumn<int>(
                name: "CameraProfileId",
                table: "CameraCellMotionDetectorRule",
                type: "int",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "Color",
                table: "CameraCellMotionDetectorRule",
                type: "nvarchar(max)",
                nullable: true);

            // EF Core reads this column to decide which entity type a row maps to, which lets the
            // table hold more than one rule type. Every existing row is stamped with the base name
            // so it still loads as CameraCellMotionDetectorRule.
            migrationBuilder.AddColumn<string>(
                name: "Discriminator",
                table: "CameraCellMotionDetectorRule",
                type: "nvarchar(max)",
                nullable: false,
                defaultValue: "CameraCellMotionDetectorRule");

            // These new setting columns are all nullable, so adding them leaves existing rows
            // holding NULL instead of requiring a default value.
            migrationBuilder.AddColumn<int>(
                name: "MinDetectionLength",
                table: "CameraCellMotionDetectorRule",
                type: "int",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "OffDetections",
                table: "CameraCellMotionDetectorRule",
                type: "int",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "OnDetections",
                table: "CameraCellMotionDetectorRule",
                type: "int",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "Regions",
                table: "CameraCellMotionDetectorRule",
                type: "nvarchar(max)",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "TotalFrames",
                table: "CameraCellMotionDetectorRule",
                type: "int",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "VectorDetections",
                table: "CameraCellMotionDetectorRule",
                type: "int",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "VectorThreshold",
                table: "CameraCellMotionDetectorRule",
                type: "int",
                nullable: true);

            // Y0 through Y18 are nineteen required bigint columns, so every insert into this table
            // must supply all of them.
            migrationBuilder.CreateTable(
                name: "CameraMotionNotification",
                columns: table => new
                {
                    NotificationId = table.Column<long>(type: "bigint", nullable: false),
                    RuleId = table.Column<int>(type: "int", nullable: false),
                    Y0 = table.Column<long>(type: "bigint", nullable: false),
                    Y1 = table.Column<long>(type: "bigint", nullable: false),
                    Y2 = table.Column<long>(type: "bigint", nullable: false),
                    Y3 = table.Column<long>(type: "bigint", nullable: false),
                    Y4 = table.Column<long>(type: "bigint", nullable: false),
                    Y5 = table.Column<long>(type: "bigint", nullable: false),
                    Y6 = table.Column<long>(type: "bigint", nullable: false),
                    Y7 = table.Column<long>(type: "bigint", nullable: false),
                    Y8 = table.Column<long>(type: "bigint", nullable: false),
                    Y9 = table.Column<long>(type: "bigint", nullable: false),
                    Y10 = table.Column<long>(type: "bigint", nullable: false),
                    Y11 = table.Column<long>(type: "bigint", nullable: false),
                    Y12 = table.Column<long>(type: "bigint", nullable: false),
                    Y13 = table.Column<long>(type: "bigint", nullable: false),
                    Y14 = table.Column<long>(type: "bigint", nullable: false),
                    Y15 = table.Column<long>(type: "bigint", nullable: false),
                    Y16 = table.Column<long>(type: "bigint", nullable: false),
                    Y17 = table.Column<long>(type: "bigint", nullable: false),
                    Y18 = table.Column<long>(type: "bigint", nullable: false)
                },
                constraints: table =>
                {
                    // NotificationId serves as both the primary key and the foreign key below.
                    // Each row therefore extends exactly one StoredNotifications row, at most one
                    // row here can exist per stored notification, and the value comes from that
                    // row rather than being generated here.
                    table.PrimaryKey("PK_CameraMotionNotification", x => x.NotificationId);
                    // Restrict makes the database refuse to delete a StoredNotifications row while
                    // a row in this table still refers to it.
                    table.ForeignKey(
                        name: "FK_CameraMotionNotification_StoredNotifications_NotificationId",
                        column: x => x.NotificationId,
                        principalTable: "StoredNotifications",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Indexing the new column speeds up finding rules by profile, including the lookups
            // the following foreign key makes when a profile is deleted.
            migrationBuilder.CreateIndex(
                name: "IX_CameraCellMotionDetectorRule_CameraProfileId",
                table: "CameraCellMotionDetectorRule",
                column: "CameraProfileId");

            // Added after both the column and its index. Restrict blocks deleting a camera profile
            // that rules still reference, while rules with a NULL CameraProfileId are not checked.
            migrationBuilder.AddForeignKey(
                name: "FK_CameraCellMotionDetectorRule_CameraProfile_CameraProfileId",
                table: "CameraCellMotionDetectorRule",
                column: "CameraProfileId",
                principalTable: "CameraProfile",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }
    }
}
