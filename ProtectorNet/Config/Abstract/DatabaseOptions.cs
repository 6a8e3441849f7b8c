/*
 * Picks the database provider; an unset DatabaseProvider is MSSQL, the enum's zero value.
 */
namespace ProtectorNet.Config.Abstract
{
    public enum DatabaseProviderType
    {
        MSSQL,
        Postgre,
        MySql
    }

    public class DatabaseOptions
    {
        public DatabaseProviderType DatabaseProvider { get; set; }
    }
}
