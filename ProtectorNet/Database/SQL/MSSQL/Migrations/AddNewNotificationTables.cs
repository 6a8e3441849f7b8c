/*
 * Up first runs a raw SQL insert, then builds three link tables that share one shape, then indexes
 * their second foreign-key columns. Each table keys a stored notification to one related row, and
 * both of its foreign keys cascade. Down drops only the three tables.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;
#nullable disable
namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
	[global::Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(global::ProtectorNet.Db.MainDatabaseContext))]
	[global::Microsoft.EntityFrameworkCore.Migrations.Migration("20250905171950_AddNewNotificationTables")]
	public partial class AddNewNotificationTables : global::Microsoft.EntityFrameworkCore.Migrations.Migration
	{
		protected override void Up(global::Microsoft.EntityFrameworkCore.Migrations.MigrationBuilder migrationBuilder)
		{
			// The SELECT yields one style row per partition whose DeletedOn is null, and NEWID()
			// gives each row its own Id. For example, three live partitions and one deleted
			// partition give three rows. Each row copies CustomerId from its partition and has
			// DayOfWeek 0 and IsBackgroundColor 0. Partitions created after this migration runs
			// get no row from this statement.
			migrationBuilder.Sql("INSERT INTO NotificationStyles (Id, DayOfWeek, NotificationTypes, Color, CustomerId, PartitionId, IsBackgroundColor) SELECT NEWID(), 0, 'INTERCOM_ACCESS_GRANTED', '#5ace5a', p.CustomerId, p.Id, 0 FROM Partitions AS p WHERE p.DeletedOn IS NULL");

			migrationBuilder.CreateTable(name: "AdministratorNotification", columns: table => new
			{
				NotificationId = table.Column<long>(type: "bigint", nullable: false),
				AdministratorId = table.Column<int>(type: "int", nullable: false)
			}, constraints: table =>
			{
				// The primary key is NotificationId alone. So a stored notification can be linked
				// to at most one administrator, and a second row for the same notification fails.
				table.PrimaryKey("PK_AdministratorNotification", x => x.NotificationId);
				// Deleting an administrator removes its link rows.
				table.ForeignKey(
					name: "FK_AdministratorNotification_Administrators_AdministratorId",
					column: x => x.AdministratorId,
					principalTable: "Administrators",
					principalColumn: "Id",
					onDelete: global::Microsoft.EntityFrameworkCore.Migrations.ReferentialAction.Cascade);
				// Deleting a stored notification also removes its link row, so the link table
				// never outlives either side.
				table.ForeignKey(
					name: "FK_AdministratorNotification_StoredNotifications_NotificationId",
					column: x => x.NotificationId,
					principalTable: "StoredNotifications",
					principalColumn: "Id",
					onDelete: global::Microsoft.EntityFrameworkCore.Migrations.ReferentialAction.Cascade);
			});

			// Same shape as the administrator table, with apartments as the other side.
			migrationBuilder.CreateTable(name: "ApartmentNotification", columns: table => new
			{
				NotificationId = table.Column<long>(type: "bigint", nullable: false),
				ApartmentId = table.Column<int>(type: "int", nullable: false)
			}, constraints: table =>
			{
				table.PrimaryKey("PK_ApartmentNotification", x => x.NotificationId);
				table.ForeignKey(
					name: "FK_ApartmentNotification_Apartments_ApartmentId",
					column: x => x.ApartmentId,
					principalTable: "Apartments",
					principalColumn: "Id",
					onDelete: global::Microsoft.EntityFrameworkCore.Migrations.ReferentialAction.Cascade);
				table.ForeignKey(
					name: "FK_ApartmentNotification_StoredNotifications_NotificationId",
					column: x => x.NotificationId,
					principalTable: "StoredNotifications",
					principalColumn: "Id",
					onDelete: global::Microsoft.EntityFrameworkCore.Migrations.ReferentialAction.Cascade);
			});

			// Same shape again, with intercoms as the other side.
			migrationBuilder.CreateTable(name: "IntercomNotification", columns: table => new
			{
				NotificationId = table.Column<long>(type: "bigint", nullable: false),
				IntercomId = table.Column<int>(type: "int", nullable: false)
			}, constraints: table =>
			{
				table.PrimaryKey("PK_IntercomNotification", x => x.NotificationId);
				table.ForeignKey(
					name: "FK_IntercomNotification_Intercoms_IntercomId",
					column: x => x.IntercomId,
					principalTable: "Intercoms",
					principalColumn: "Id",
					onDelete: global::Microsoft.EntityFrameworkCore.Migrations.ReferentialAction.Cascade);
				table.ForeignKey(
					name: "FK_IntercomNotification_StoredNotifications_NotificationId",
					column: x => x.NotificationId,
					principalTable: "StoredNotifications",
					principalColumn: "Id",
					onDelete: global::Microsoft.EntityFrameworkCore.Migrations.ReferentialAction.Cascade);
			});

			// The primary key covers only NotificationId, so this index serves lookups by
			// administrator and the cascade deletes from Administrators.
			migrationBuilder.CreateIndex(
				name: "IX_AdministratorNotification_AdministratorId",
				table: "AdministratorNotification",
				column: "AdministratorId");

			migrationBuilder.CreateIndex(
				name: "IX_ApartmentNotification_ApartmentId",
				table: "ApartmentNotification",
				column: "ApartmentId");

			migrationBuilder.CreateIndex(
				name: "IX_IntercomNotification_IntercomId",
				table: "IntercomNotification",
				column: "IntercomId");
		}

		/// <summary>
		/// None of the three tables references another, so they can be dropped in any order.
		/// </summary>
		protected override void Down(global::Microsoft.EntityFrameworkCore.Migrations.MigrationBuilder migrationBuilder)
		{
			migrationBuilder.DropTable(name: "AdministratorNotification");

			migrationBuilder.DropTable(name: "ApartmentNotification");

			migrationBuilder.DropTable(name: "IntercomNotification");
		}
	}
}
