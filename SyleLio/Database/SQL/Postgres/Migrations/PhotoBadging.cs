/*
 * Defines a partial Entity Framework Core migration with an empty parameterless constructor.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ProtectorNet.Database.SQL.Postgres.Migrations
{
    public partial class PhotoBadging : Migration
    {
        public PhotoBadging()
        {
        }
    }
}
