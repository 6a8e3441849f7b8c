/*
 * Declares an Entity Framework Core migration class whose public parameterless constructor only
 * calls the base.
 */
using Microsoft.EntityFrameworkCore.Migrations;

namespace ProtectorNet.Database.SQL.MSSQL.Migrations;

/// <inheritdoc />
public partial class AddMobileCredVoipToken : Migration
{
    public AddMobileCredVoipToken() : base()
    {
    }
}
