/*
 * EF Core migration whose upgrade grants the 'Update_Security' permission to every administrator
 * that is neither soft-deleted nor a system admin, while its downgrade leaves the inserted rows in
 * place.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{

	/// <inheritdoc />
	[DbContext(typeof(MainDatabaseContext))]
	[Migration("20231206193640_GrantUpdatePasswordPerm")]
	public partial class GrantUpdatePasswordPerm : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
			// INSERT...SELECT adds one allowed, priority-1 privilege row per matching
			// administrator in a single statement; if no administrator matches, nothing is
			// inserted.
			migrationBuilder.Sql("INSERT INTO Privileges(PermissionId, AdministratorId, Allow, Priority) SELECT 'Update_Security', Id, 1, 1 FROM Administrators WHERE DeletedOn IS NULL AND SystemAdmin = 0");
		}

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
		}
    }
}
