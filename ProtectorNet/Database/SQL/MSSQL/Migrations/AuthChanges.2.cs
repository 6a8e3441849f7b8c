/*
 * Registers AuthChanges as an EF Core migration for MainDatabaseContext, keyed by the timestamped
 * identifier that EF Core uses to order migrations.
 */
using ProtectorNet.Db;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20220818192317_AuthChanges")]
    public partial class AuthChanges : Migration {
        /// <summary>
        /// EF Core creates migrations through a public parameterless constructor, so this
        /// constructor must stay public and take no arguments.
        /// </summary>
        public AuthChanges() {
        }
    }
}
