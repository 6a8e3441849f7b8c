/*
 * Builds and caches the Windows service controllers the application manages: the web server and
 * system manager services, a Schlage server service when one is installed, and database services
 * found from connection strings. LoadServices fills the cache on first use under a lock.
 * GetServices and GetService both go through it, while GetOSService builds a controller for any
 * service id without touching the cache. Every controller is created through the dependency
 * injection container from a category, a service id and a display name. In multi-tenant mode each
 * enabled tenant's connection string is inspected, and database controllers whose Id is already
 * cached are skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Native.Abstract;
using ProtectorNet.Native.Abstract.Services;
using System.Data.SqlClient;
using ProtectorNet.Lang;
using ProtectorNet.MultiTenant.Abstract;

    namespace ProtectorNet.Native.Windows.Services;

    public class WindowsServiceManager : IServiceManager
    {
        /// <summary>
        /// Stays null until LoadServices first runs; GetService calls LoadServices first so the
        /// FirstOrDefault below never sees null.
        /// </summary>
        private List<IServiceController> _serviceCache = null;
        private readonly IServiceProvider _serviceProvider;
        private readonly IMultiTenantConfigurationManager _multiTenantConfigurationManager;
        private readonly WebServerOptions _webServerOptions;
        /// <summary>
        /// Serialises the check-and-build in LoadServices so concurrent first calls do not each
        /// build a list.
        /// </summary>
        private object _lock = new Object();
        
        public WindowsServiceManager(IMultiTenantConfigurationManager multiTenantConfigurationManager, IServiceProvider serviceProvider, WebServerOptions webServerOptions)
        {
            _multiTenantConfigurationManager = multiTenantConfigurationManager;
            _serviceProvider = serviceProvider;
            _webServerOptions = webServerOptions;
        }

        public List<IServiceController> GetServices() => LoadServices();

        public IServiceController GetService(ServiceCategory category)
        {
            LoadServices();
            return _serviceCache.FirstOrDefault(e => e.Category == category);
        }
        
        /// <summary>
        /// Not cached: each call returns a new controller, using the id as both service id and
        /// display name.
        /// </summary>
        public IServiceController GetOSService(string id) => CreateController(ServiceCategory.OSService, id, id);

        private List<IServiceController> LoadServices()
        {
            lock (_lock)
            {
                // The built list always starts with two entries, so after the first build this
                // returns the cached list; only a null or empty list is rebuilt.
                if(_serviceCache != null && _serviceCache.Count > 0) return _serviceCache;
                
                _serviceCache = new List<IServiceController>
                {
                    CreateController(ServiceCategory.WebServerService, Vendor.WebServerService, SystemWide.WebServer),
                    CreateController(ServiceCategory.SysManagerService, Vendor.SysManagerService, SystemWide.SysManagerService)
                };

                // Matches installed services by name prefix, but the controller is created with
                // the prefix itself as its id.
                if (ServiceController.GetServices().FirstOrDefault(e=>e.ServiceName.StartsWith(Vendor.SchlageServerService)) != null)
                {
                    var sschlage = CreateController(ServiceCategory.SchlageServerService, Vendor.SchlageServerService, SystemWide.SchlageServerService);
                    _serviceCache.Add(sschlage);
                }

                if (!_multiTenantConfigurationManager.MultiTenantMode)
                {
                    IServiceController? service =
                        GetDatabaseService(_webServerOptions.DatabaseProvider, _webServerOptions.ConnectionString);

                    if (service != null)
                        _serviceCache.Add(service);
                }
                else
                {
                    var tenants = _multiTenantConfigurationManager.GetEnabledTenants();
                    
                    foreach (var tenant in tenants)
                    {
                        IServiceController? dbService = GetDatabaseService(_webServerOptions.DatabaseProvider, tenant.ConnectionString);
                        // Tenants sharing one database service produce controllers with the same
                        // Id, so only the first is added.
                        if(dbService != null && _serviceCache.Count(e=>e.Id == dbService.Id) > 0)
                            continue;
                        
                        if (dbService != null)
                            _serviceCache.Add(dbService);
                    }
                }

                return _serviceCache;
            }
        }

        private IServiceController? GetDatabaseService(DatabaseProviderType providerType, string connString)
        {
            switch (providerType)
            {
                case DatabaseProviderType.MSSQL:
                {
                    SqlConnectionStringBuilder connectionString = new(connString);

                    // Only a named instance, with a backslash in Data Source, maps to a service; a
                    // missing data source or a default instance yields null and adds nothing.
                    if(string.IsNullOrEmpty(connectionString.DataSource)
                       || connectionString.DataSource.IndexOf("\\") == -1)
                        return null;
                    
                    // Example: Data Source "srv\SQLEXPRESS" gives "SQLEXPRESS", so the service id
                    // is "MSSQL$SQLEXPRESS".
                    var sqlServiceName = connectionString.DataSource.Substring(connectionString.DataSource.IndexOf("\\")+1);
                    
                    IServiceController service = CreateController(ServiceCategory.DatabaseService, $"MSSQL${sqlServiceName}", String.Format(SystemWide.MSSQLService, sqlServiceName));
                    return service;
                }
                
                case DatabaseProviderType.Postgre:
                {
                    NpgsqlConnectionStringBuilder connectionString = new NpgsqlConnectionStringBuilder(connString);
                    // Only "localhost" or this machine's name, compared case-insensitively, is
                    // considered; any other host yields null.
                    if (string.IsNullOrEmpty(connectionString.Host) ||
                        (
                         connectionString.Host.ToLower() != "localhost"
                         && connectionString.Host.ToLower() != Environment.MachineName.ToLower()
                         ))
                        return null;
                    
                    // Takes the first installed service whose name starts with "postgresql-x64";
                    // with several installed, enumeration order decides which one.
                    var psqlService = ServiceController.GetServices().FirstOrDefault(e=>e.ServiceName.StartsWith("postgresql-x64"));

                    if (psqlService == null)
                        return null;

                    IServiceController service = CreateController(ServiceCategory.DatabaseService, psqlService.ServiceName, SystemWide.PostgresService);
                    return service;
                }
                default:
                    // Any other provider type throws, and the exception leaves LoadServices and so
                    // GetServices or GetService.
                    throw new NotImplementedException("providerType");
            }
        }

        /// <summary>
        /// ActivatorUtilities passes category, id and name as explicit constructor arguments and
        /// resolves any other WindowsServiceController parameters from _serviceProvider.
        /// </summary>
        private IServiceController CreateController(ServiceCategory category, string id, string name) =>
            ActivatorUtilities.CreateInstance<WindowsServiceController>(_serviceProvider, category, id, name);
    }
