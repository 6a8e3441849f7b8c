using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;
using ProtectorNet.Db.SQL;
using ProtectorNet.Protocol.Shared;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    public partial class AddPOEVirtualIO : Migration
    {
    }
}
