/*
 * Declares an Entity Framework Core migration whose only shown member is an empty constructor.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    public partial class ReportEmailSettings_Disable : Migration
    {
        /// <summary>
        /// Entity Framework Core creates migrations through a public parameterless constructor, so
        /// keep this one.
        /// </summary>
        public ReportEmailSettings_Disable()
        {
        }
    }
}
