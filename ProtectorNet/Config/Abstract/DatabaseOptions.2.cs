/*
 * Selects the database provider; left unset, it is MSSQL, the enum value zero.
 */
namespace ProtectorNet.Config.Abstract
{
    public enum DatabaseProviderType
    {
        MSSQL = 0,
        Postgre = 1,

    }

    public class DatabaseOptions
    {
        public DatabaseProviderType DatabaseProvider { get; set; }
    }
}
