/*
 * Declares the RoomPartitionId schema migration, an EF Core Migration subclass with an empty
 * constructor.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    /// <inheritdoc />
    public partial class RoomPartitionId : Migration
    {
        public RoomPartitionId()
        {
        }
    }
}
