/*
 * Applying this step adds a composite primary key on Id and Vault to the CustomFields table
 * through raw SQL, and rolling it back drops that key again. Up and Down refer to the key by the
 * same constraint name.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Operations;

#nullable disable

namespace ProtectorNet.Database.SQL.Postgres.Migrations
{
    /// <inheritdoc />
    public partial class CustomFieldPartition : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // PRIMARY KEY (Id, Vault) eklenerek partitioning kuralı sağlanıyor.
            migrationBuilder.Sql(@"
                ALTER TABLE ""CustomFields"" 
                ADD CONSTRAINT ""PK_CustomFields"" PRIMARY KEY (""Id"", ""Vault"");
            ");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The constraint is dropped by the exact name Up created. If the name changes in only
            // one method, rollback fails because PostgreSQL finds no constraint by that name.
            migrationBuilder.Sql(@"
                ALTER TABLE ""CustomFields"" 
                DROP CONSTRAINT ""PK_CustomFields"";
            ");
        }
    }
}
