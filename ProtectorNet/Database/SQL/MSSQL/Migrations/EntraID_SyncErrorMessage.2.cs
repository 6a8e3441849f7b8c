/*
 * Declares a partial EF Core migration class.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    public partial class EntraID_SyncErrorMessage : Migration
    {
        /// <summary>
        /// EF Core creates migrations through a parameterless constructor.
        /// </summary>
        public EntraID_SyncErrorMessage() { }
    }
}
