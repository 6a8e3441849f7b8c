using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using NpgsqlTypes;
using ProtectorNet.Db;
using ProtectorNet.Db.Models.User;
using ProtectorNet.Db.Models.Room;
using Microsoft.EntityFrameworkCore;

#nullable disable

namespace ProtectorNet.Database.SQL.Postgres.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20241129195756_RoomSoftDeleted")]
    public partial class RoomSoftDeleted : Migration
    {
    }
}
