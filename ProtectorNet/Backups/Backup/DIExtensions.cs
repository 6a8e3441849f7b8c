/*
 * Registers the backup services as singletons, so the whole application shares one BackupScheduler
 * and its timer dictionary, and maps IDatabaseBackupFactory to DatabaseBackupFactory.
 */
using ProtectorNet.Backups.Backup;
using ProtectorNet.Backups.Backup.Database;
using Microsoft.Extensions.DependencyInjection;

namespace ProtectorNet.Backups.Backup
{
    public static class DIExtensions
    {
        public static IServiceCollection AddBackups(this IServiceCollection serviceCollection)
        {
            serviceCollection.AddSingleton<BackupSettingsManager>();
            serviceCollection.AddSingleton<ProtectorBackupHelper>();
            serviceCollection.AddSingleton<BackupScheduler>();
            serviceCollection.AddSingleton<SQLScriptBackupHelper>();
            serviceCollection.AddSingleton<IDatabaseBackupFactory, DatabaseBackupFactory>();
            return serviceCollection;
        }
    }
}
