/*
 * Gives the AddMasterCode Entity Framework Core migration a public parameterless constructor.
 */
namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Migrations;
    using Microsoft.EntityFrameworkCore.Metadata;
    using ProtectorNet.Db;

    public partial class AddMasterCode : Migration
    {
        /// <summary>
        /// The empty body adds nothing beyond calling the base Migration constructor.
        /// </summary>
        public AddMasterCode():base()
        {
            
        }  
    }
}
