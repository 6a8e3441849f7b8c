/*
 * Up and Down are exact inverses over one column, so Entity Framework can apply or revert this
 * step in order with the other MainDatabaseContext migrations.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20230127184925_Added Card Id To OdysseyDSRLink")]
    public partial class AddedCardIdToOdysseyDSRLink : Migration
    {

        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing rows need no default and get NULL, letting the column be added
            // to a populated table.
            migrationBuilder.AddColumn<int>(
                name: "CardId",
                table: "OdysseyDSRLink",
                type: "int",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Any card ids stored in the column are lost on rollback.
            migrationBuilder.DropColumn(
                name: "CardId",
                table: "OdysseyDSRLink");
        }
    }
}
