using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations;

/// <inheritdoc />
public partial class DormakabaEnableAutoRelock : Migration
{
}
