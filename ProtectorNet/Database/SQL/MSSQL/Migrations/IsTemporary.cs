#nullable disable

using Microsoft.EntityFrameworkCore.Migrations;

#pragma warning disable CA1861



namespace ProtectorNet.Database.SQL.MSSQL.Migrations;

public partial class IsTemporary : Migration
{
    

}
