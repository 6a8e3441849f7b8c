/*
 * Declares an Entity Framework Core migration tied to MainDatabaseContext; EF Core sorts
 * migrations by the id in its Migration attribute.
 */
namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Migrations;
    using ProtectorNet.Db;
    using System.Diagnostics.CodeAnalysis;

    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20221110182614_Notes Column Added To Users")]
    public partial class NotesColumnAddedToUsers : Migration
    {
        /// <summary>
        /// A public parameterless constructor lets EF Core create the migration by reflection.
        /// </summary>
        public NotesColumnAddedToUsers() { }
    }
}
