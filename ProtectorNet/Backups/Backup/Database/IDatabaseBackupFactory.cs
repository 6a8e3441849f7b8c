/*
 * Chooses the database backup provider for a database provider type.
 */
using ProtectorNet.Config.Abstract;
using ProtectorNet.Native.Abstract;

namespace ProtectorNet.Backups.Backup.Database
{
    public interface IDatabaseBackupFactory
    {
        IDatabaseBackupProvider GetBackupProvider(DatabaseProviderType providerType);
    }
}
