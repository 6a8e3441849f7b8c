#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
	using Microsoft.EntityFrameworkCore.Infrastructure;
	using Microsoft.EntityFrameworkCore.Metadata;
	using Microsoft.EntityFrameworkCore.Migrations;

	using ProtectorNet.Db;

	[DbContext(typeof(MainDatabaseContext))]
	[Migration("20231122195349_AutoCheckOut")]
	public partial class AutoCheckOut : Migration
	{
	}
}
