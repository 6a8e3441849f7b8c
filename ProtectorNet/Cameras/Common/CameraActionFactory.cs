/*
 * Once, at construction, scans every loaded assembly for concrete ICameraIntegratorActions types.
 * It creates each one through dependency injection and indexes it by its own Type, so GetActions
 * later returns the handler for an integrator type, or null.
 */
using CameraIntegratorType = ProtectorNet.Cameras.Abstract.CameraIntegratorType;
using Microsoft.Extensions.DependencyInjection;
using System.Reflection;

namespace ProtectorNet.Cameras.Common
{
    public class CameraActionFactory : ICameraActionFactory
    {
        private readonly IServiceScopeFactory _serviceScopeFactory;
        private readonly Dictionary<CameraIntegratorType, ICameraIntegratorActions> _actions = new();

        public CameraActionFactory(IServiceScopeFactory serviceScopeFactory)
        {
            this._serviceScopeFactory = serviceScopeFactory;
            this.LoadActions();
        }

        public void LoadActions()
        {
            var scope = this._serviceScopeFactory.CreateScope();

            var assemblies = AppDomain.CurrentDomain.GetAssemblies().OrderBy(e => e.FullName);
            // Only assemblies already loaded into the AppDomain are scanned, so handler types in
            // assemblies loaded later are never registered.
            var types = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(x => { try { return x.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } })
                .Where(x => !x.IsInterface && !x.IsAbstract && typeof(ICameraIntegratorActions).IsAssignableFrom(x))
                .Distinct();


            foreach(var type in types)
            {
                var instance = ActivatorUtilities.CreateInstance(scope.ServiceProvider, type) as ICameraIntegratorActions;
                // Dictionary.Add throws ArgumentException on a repeated key, so two handlers
                // reporting the same Type, or a second call to LoadActions, fails here.
                this._actions.Add(instance.Type, instance);

                // The Profile T handler also serves OEM_ONVIF_PROFILE_T, so both keys point to one
                // shared instance.
                if (instance.Type == CameraIntegratorType.THIRD_PARTY_ONVIF_PROFILE_T)
                    this._actions.Add(CameraIntegratorType.OEM_ONVIF_PROFILE_T, instance);
            }
        }

        public ICameraIntegratorActions? GetActions(CameraIntegratorType type)
        {
            if (this._actions.TryGetValue(type, out ICameraIntegratorActions ?val))
                return val;

            return null;
        }
    }
}
