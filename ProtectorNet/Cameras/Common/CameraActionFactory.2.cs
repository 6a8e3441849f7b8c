/*
 * Builds one ICameraIntegratorActions instance per integrator type when constructed, by scanning
 * every loaded assembly for concrete implementations, creating each through dependency injection
 * and indexing it by its Type property. GetActions then only looks up that dictionary, so
 * implementations in assemblies loaded after construction are not found unless LoadActions runs
 * again.
 */
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Cameras.Abstract;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace ProtectorNet.Cameras.Common
{
    public class CameraActionFactory : ICameraActionFactory
    {
        private readonly IServiceScopeFactory _serviceScopeFactory;
        private readonly Dictionary<CameraIntegratorType, ICameraIntegratorActions> _actions =
            new Dictionary<CameraIntegratorType, ICameraIntegratorActions>();
        public CameraActionFactory(IServiceScopeFactory serviceScopeFactory)
        {
            _serviceScopeFactory = serviceScopeFactory;
            LoadActions();
        }

        public void LoadActions()
        {
            var scope = _serviceScopeFactory.CreateScope();
            var allActionTypes =
                AppDomain.CurrentDomain.GetAssemblies().SelectMany(x => x.GetTypes())
                .Where(x => !x.IsInterface && !x.IsAbstract && typeof(ICameraIntegratorActions).IsAssignableFrom(x))
                .Distinct();
            foreach (var actionType in allActionTypes)
            {
                // ActivatorUtilities fills constructor parameters from the scope's provider, so an
                // implementation does not itself need to be registered with the container.
                var instance = ActivatorUtilities.CreateInstance(scope.ServiceProvider, actionType) as ICameraIntegratorActions;
                // Add throws ArgumentException when two implementations report the same Type, or
                // when LoadActions runs a second time, because the keys already exist.
                _actions.Add(instance.Type, instance);
            }
        }

        public ICameraIntegratorActions GetActions(CameraIntegratorType type)
        {
            // The indexer throws KeyNotFoundException for any type that no loaded implementation
            // reports.
            return _actions[type];
        }
        
    }
}
