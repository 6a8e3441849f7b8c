/*
 * Entity Framework Core runs Up to apply this step and Down to revert it; Down undoes Up's two
 * changes in reverse order. The attributes bind it to MainDatabaseContext and give the identifier
 * recorded as applied.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20231117175106_Add_POEUserAction_Column")]
    public partial class Add_POEUserAction_Column : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
	        migrationBuilder.AlterColumn<int>(
		        name: "PanelActionId",
		        table: "UserReaderPanelActions",
		        nullable: true,
		        oldClrType: typeof(int),
		        oldType: "int");

	        // Since the column disallows nulls, the default of 0 is the value every existing row
	        // receives.
	        migrationBuilder.AddColumn<int>(
		        name: "POEAction",
		        table: "UserReaderPanelActions",
		        nullable: false,
		        defaultValue: 0);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
	        migrationBuilder.DropColumn(
		        name: "POEAction",
		        table: "UserReaderPanelActions");

	        // oldNullable tells the provider the column currently allows nulls before it is
	        // tightened back.
	        migrationBuilder.AlterColumn<int>(
		        name: "PanelActionId",
		        table: "UserReaderPanelActions",
		        type: "int",
		        nullable: false,
		        oldClrType: typeof(int),
		        oldNullable: true);
        }
    }
}
