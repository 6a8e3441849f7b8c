/*
 * Maps a database provider type to the backup provider registered for it in the
 * dependency-injection container, resolving it through a newly created scope.
 */
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Native.Abstract;
using System;

namespace ProtectorNet.Backups.Backup.Database
{
    public class DatabaseBackupFactory : IDatabaseBackupFactory
    {
        private readonly IServiceScopeFactory _serviceScopeFactory;

        public DatabaseBackupFactory(IServiceScopeFactory serviceScopeFactory)
        {
            _serviceScopeFactory = serviceScopeFactory;
        }

        public IDatabaseBackupProvider GetBackupProvider(DatabaseProviderType providerType)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                // The SQL Server type gets SQLScriptBackupHelper and the PostgreSQL type gets
                // IPostgresBackup; any other value throws NotImplementedException. GetService
                // returns null when the service is not registered, so the result can be null.
                switch (providerType)
                {
                    case DatabaseProviderType.MSSQL:
                        return scope.ServiceProvider.GetService<SQLScriptBackupHelper>();
                    case DatabaseProviderType.Postgre:
                        return scope.ServiceProvider.GetService<IPostgresBackup>();
                    default:
                        throw new NotImplementedException(nameof(providerType));
                }
            }            
        }
    }
}
