using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;
namespace ProtectorNet.Database.SQL.MSSQL.Migrations;

public partial class AddIntercomMACAddress : Migration
{
}
