/*
 * Supplies controllers for systemd units. The web server, system manager and database controllers
 * are built once and kept, while OS units get a new controller on each request. Every controller
 * is created through the dependency injection container.
 */
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Lang;
using ProtectorNet.Native.Abstract;
using ProtectorNet.Native.Abstract.Services;

namespace ProtectorNet.Native.Linux.Services
{
    public class SystemdServiceManager : IServiceManager
    {
        /// <summary>
        /// GetServices hands out this same list, so a caller's changes to it are also seen by
        /// GetService.
        /// </summary>
        private readonly List<IServiceController> _serviceCache;
        private readonly IServiceProvider _serviceProvider;

        public SystemdServiceManager(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
            _serviceCache = new List<IServiceController>
            {
                CreateController(ServiceCategory.WebServer, "webserver", SystemWide.WebServer),
                CreateController(ServiceCategory.SystemManager, "sysmanager", SystemWide.SysManagerService),
                CreateController(ServiceCategory.Database, "postgresql", SystemWide.PostgresService)
            };
        }

        public List<IServiceController> GetServices()
            => _serviceCache;

        /// <summary>
        /// Returns null for categories outside the cached set, including OS.
        /// </summary>
        public IServiceController? GetService(ServiceCategory category)
            => _serviceCache.FirstOrDefault(e => e.Category == category);

        /// <summary>
        /// Not cached: each call builds a new controller whose id also serves as its name.
        /// </summary>
        public IServiceController GetOSService(string id)
            => CreateController(ServiceCategory.OS, id, id);

        /// <summary>
        /// The logger comes from the provider, and the given values fill the remaining constructor
        /// parameters.
        /// </summary>
        private IServiceController CreateController(ServiceCategory category, string id, string name)
            => ActivatorUtilities.CreateInstance<SystemdServiceController>(_serviceProvider, category, id, name);
    }
}
