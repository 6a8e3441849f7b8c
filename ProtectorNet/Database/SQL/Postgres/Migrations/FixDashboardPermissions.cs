/*
 * Gives an EF Core migration class a public parameterless constructor that adds nothing beyond the
 * base Migration constructor.
 */
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Db;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ProtectorNet.Database.SQL.Postgres.Migrations
{
    public partial class FixDashboardPermissions : Migration
    {
        /// <summary>
        /// The body is empty, so creating this migration sets up no extra state.
        /// </summary>
        public FixDashboardPermissions()
        {
        }
    }
}
