/*
 * Declares the SchlageLocksets Entity Framework Core migration class, deriving from Migration, and
 * gives it an empty public parameterless constructor.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

using ProtectorNet.Db;

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    public partial class SchlageLocksets : Migration
    {
        /// <summary>
        /// Runs only the base Migration constructor and sets no state of its own.
        /// </summary>
        public SchlageLocksets()
        {
        }
    }
}
