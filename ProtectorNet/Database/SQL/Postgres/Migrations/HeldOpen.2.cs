#pragma warning disable CS8981

using Microsoft.EntityFrameworkCore.Migrations;

namespace ProtectorNet.Database.SQL.Postgres.Migrations;

// ReSharper disable once InconsistentNaming
public partial class HeldOpen : Migration {
}
