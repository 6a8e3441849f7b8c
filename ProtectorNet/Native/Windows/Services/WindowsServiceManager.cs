/*
 * Builds and caches the controllers for the services this server depends on. The web server and
 * system manager are always included, the door-lock integration and recording services only when a
 * matching installed service is found, and database services are derived from connection strings.
 * LoadServices fills the cache once under a lock, and GetServices and GetService both read through
 * it, while GetOSService skips the cache entirely. GetDatabaseService returns a controller only
 * for a database it can tie to a local service, and CreateController builds every controller
 * through dependency injection.
 */
using System.Runtime.Versioning;
using System.ServiceProcess;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ProtectorNet.CommonActors;
using ProtectorNet.Native.Abstract;
using ProtectorNet.Native.Abstract.Services;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Lang;
using Npgsql;
using System.Data.SqlClient;

namespace ProtectorNet.Native.Windows.Services
{
    [SupportedOSPlatform("windows")]
    public class WindowsServiceManager : IServiceManager
    {
        /// <summary>
        /// Stays null until the first load. Once filled, it always holds at least the web server
        /// and system manager entries, so every later call returns this same list and services
        /// installed afterwards are never added.
        /// </summary>
        private List<IServiceController> _serviceCache;

        private readonly IServiceProvider _serviceProvider;
        private readonly IMultiTenantConfigurationManager _multiTenantConfigurationManager;
        private readonly WebServerOptions _webServerOptions;
        
        /// <summary>
        /// Serialises the check-and-build in LoadServices so that concurrent first calls do not
        /// both build the list.
        /// </summary>
        private object _lock = new object();

        public WindowsServiceManager(IMultiTenantConfigurationManager multiTenantConfigurationManager, IServiceProvider serviceProvider, WebServerOptions webServerOptions)
        {
            _multiTenantConfigurationManager = multiTenantConfigurationManager;
            _serviceProvider = serviceProvider;
            _webServerOptions = webServerOptions;
        }

        public List<IServiceController> GetServices() => LoadServices();

        public IServiceController? GetService(ServiceCategory category)
        {
            LoadServices();
            
            return _serviceCache.FirstOrDefault(e => e.Category == category);
        }

        /// <summary>
        /// Builds a new, uncached controller on every call, with the given id used as both the
        /// service id and the display name.
        /// </summary>
        public IServiceController? GetOSService(string id) => CreateController(ServiceCategory.OS, id, id);

        private List<IServiceController> LoadServices()
        {
            lock (_lock)
            {
                if (_serviceCache != null && _serviceCache.Count > 0)
                {
                    return _serviceCache;
                }

                _serviceCache = new List<IServiceController>()
                {
                    CreateController(ServiceCategory.WebServer, Vendor.WebServerService, SystemWide.WebServer),
                    CreateController(ServiceCategory.SystemManager, Vendor.SysManagerService, SystemWide.SysManagerService),
                };

                // get all services installed on this machine
                var systemServices = ServiceController.GetServices();

                // look for schlage service
                if (systemServices.Any(e => e.ServiceName.StartsWith(Vendor.SchlageServerService)))
                {
                    // The install check is a prefix match on service names, but the controller is
                    // always given the fixed vendor name as its id rather than the name that
                    // matched.
                    var item = CreateController(ServiceCategory.SchlageServer, Vendor.SchlageServerService, SystemWide.SchlageServerService);

                    _serviceCache.Add(item);
                }

                // look for recording service
                if (systemServices.Any(e => e.ServiceName.StartsWith(Vendor.RecordingService)))
                {
                    var item = CreateController(ServiceCategory.RecordingServer, Vendor.RecordingService, SystemWide.RecordingServerService);

                    _serviceCache.Add(item);
                }

                if (!_multiTenantConfigurationManager.MultiTenantMode)
                {
                    var dbService = GetDatabaseService(_webServerOptions.DatabaseProvider, _webServerOptions.ConnectionString);

                    if (dbService != null)
                        _serviceCache.Add(dbService);
                }
                else
                {
                    var tenants = _multiTenantConfigurationManager.GetEnabledTenants();

                    foreach (var item in tenants)
                    {
                        var dbService = GetDatabaseService(_webServerOptions.DatabaseProvider, item.ConnectionString);

                        if (dbService != null)
                        {
                            // Tenants whose databases sit on the same instance produce the same
                            // id. For example, two tenants on a data source ending in \SQLEXPRESS
                            // both yield MSSQL$SQLEXPRESS, so the second one is skipped.
                            if (_serviceCache.Count(e => e.Id == dbService.Id) > 0)
                            {
                                continue;
                            }

                            _serviceCache.Add(dbService);
                        }
                    }
                }

                return _serviceCache;
            }
        }

        private IServiceController? GetDatabaseService(DatabaseProviderType providerType, string connString)
        {
            if (providerType == DatabaseProviderType.MSSQL)
            {
                var connectionStringBuilder = new SqlConnectionStringBuilder(connString);

                // Only the host\instance form is accepted; a data source without a backslash
                // yields no SQL entry. Everything after the first backslash is taken as the
                // instance name, so "db01\SQLEXPRESS" gives "SQLEXPRESS".
                if (string.IsNullOrEmpty(connectionStringBuilder.DataSource) || connectionStringBuilder.DataSource.IndexOf("\\") == -1)
                    return null;

                var instance = connectionStringBuilder.DataSource.Substring(connectionStringBuilder.DataSource.IndexOf("\\") + 1);

                return CreateController(ServiceCategory.Database, $"MSSQL${instance}", string.Format(SystemWide.MSSQLService, instance));
            }

            if (providerType == DatabaseProviderType.Postgre)
            {
                var connectionStringBuilder = new NpgsqlConnectionStringBuilder(connString);

                // Only "localhost" or this machine's name, compared case-insensitively, counts as
                // local. Any other host, including an IP address, yields null.
                if (string.IsNullOrEmpty(connectionStringBuilder.Host) || connectionStringBuilder.Host.ToLower() != "localhost" && connectionStringBuilder.Host.ToLower() != Environment.MachineName.ToLower())
                    return null;

                // Uses the first installed service whose name begins with the prefix, and keeps
                // that real service name as the id.
                var item = ServiceController.GetServices().FirstOrDefault(e => e.ServiceName.StartsWith($"postgresql-x64"));

                if (item == null)
                    return null;

                return CreateController(ServiceCategory.Database, item.ServiceName, SystemWide.PostgresService);
            }

            // Any other provider throws here, and the exception propagates out of LoadServices.
            throw new NotImplementedException(nameof(providerType));
        }

        private IServiceController CreateController(ServiceCategory category, string id, string name)
        {
            // The category, id and name are passed explicitly, and any other constructor
            // parameters of WindowsServiceController are resolved from the service provider.
            return ActivatorUtilities.CreateInstance<WindowsServiceController>(_serviceProvider, category, id, name);
        }
    }
}
