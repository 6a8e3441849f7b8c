using Microsoft.EntityFrameworkCore.Migrations;

namespace ProtectorNet.Database.SQL.MSSQL.Migrations;

public partial class AddHasVisitorAccessLinkPermission : Migration
{
}
