#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Migrations;
    using Microsoft.EntityFrameworkCore.Design;
    using Microsoft.EntityFrameworkCore;

    using ProtectorNet.Db;

    /// <inheritdoc />
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20231027135258_AddCardMappingSortOrderColumn")]
    public partial class AddCardMappingSortOrderColumn : Migration
    {

    }

}
