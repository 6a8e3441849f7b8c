using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ProtectorNet.Database.SQL.Postgres.Migrations.Migrations
{
    public partial class AddRecStorageMaxAge
        : Migration { }
}
