/*
 * Builds a database context for one tenant on demand. It looks the tenant up by id, applies that
 * tenant's connection string to SQL Server or PostgreSQL options picked from the web server
 * settings, and then creates the context through the service provider. The overload that takes an
 * action calls the first method and then lets the caller adjust the context.
 */
using System;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Db;


namespace ProtectorNet.MultiTenant.Database;

public class TenantDatabaseLocator : ITenantDatabaseLocator
{
    private readonly IMultiTenantConfigurationManager _multiTenantConfigurationManager;
    private readonly IServiceProvider _serviceProvider;
    
    private readonly WebServerOptions _webServerOptions;
    public TenantDatabaseLocator(IMultiTenantConfigurationManager multiTenantConfigurationManager, 
        IServiceProvider serviceProvider, 
        WebServerOptions webServerOptions)
    {
        _multiTenantConfigurationManager = multiTenantConfigurationManager;
        _serviceProvider = serviceProvider;
        _webServerOptions = webServerOptions;
    }


    public async Task<MainDatabaseContext?> LocateDatabase(Guid tenantId)
    {
        var tenant = await _multiTenantConfigurationManager.FindTenant(tenantId);
        // An unknown tenant yields null rather than an exception, and no options are built.
        if (tenant is null)
            return null;
        string connString = tenant.ConnectionString;
        var optionsBuilder = new DbContextOptionsBuilder<MainDatabaseContext>();
        // A provider value other than these two leaves the builder with no database provider
        // configured.
        switch (_webServerOptions.DatabaseProvider)
        {
            case DatabaseProviderType.MSSQL:
                optionsBuilder.UseSqlServer(connString, e =>
                {
                    // Migrations are read from the assembly that defines MainDatabaseContext.
                    e.MigrationsAssembly(typeof(MainDatabaseContext).Assembly.GetName().Name);
                    // A 600-second command timeout, applied for SQL Server only.
                    e.CommandTimeout(600);
                });
                break;
            case DatabaseProviderType.Postgre:
                optionsBuilder.UseNpgsql(connString, e =>
                {
                    e.MigrationsAssembly(typeof(MainDatabaseContext).Assembly.GetName().Name);
                });
                break;
        }

        // Replaces EF Core's migrations assembly service with ProviderMigrationsAssembly for
        // either provider.
        optionsBuilder.ReplaceService<IMigrationsAssembly, ProviderMigrationsAssembly>();

        // The options and tenant are passed as explicit constructor arguments, and any other
        // constructor parameters are resolved from the service provider.
        return ActivatorUtilities.CreateInstance<MainDatabaseContext>(_serviceProvider, optionsBuilder.Options,tenant);
    }

    public async Task<MainDatabaseContext?> LocateDatabase(Guid tenantId, Action<MainDatabaseContext> builder)
    {
        var dbContext = await LocateDatabase(tenantId);
        // The action runs only on a found context, and a null result is returned unchanged.
        if (dbContext is not null)
            builder(dbContext);
        return dbContext;
    }
}
