namespace ProtectorNet.Native.Abstract
{
    /// <summary>
    /// The backup provider of PostgreSQL tenant databases (pg_dump and pg_restore of the platform).
    /// </summary>
    public interface IPostgresBackup : IDatabaseBackupProvider
    {
    }
}
