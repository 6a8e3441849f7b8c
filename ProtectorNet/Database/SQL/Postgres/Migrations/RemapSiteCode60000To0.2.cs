#nullable disable

using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using ProtectorNet.Db;

namespace ProtectorNet.Database.SQL.Postgres.Migrations
{

	[DbContext(typeof(MainDatabaseContext))]
	[Migration("20201020192749_RemapSiteCode60000To0")]
	public partial class RemapSiteCode60000To0 : Migration
	{
	}

}
