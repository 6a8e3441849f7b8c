/*
 * Builds a registry of action types once, in the constructor, by scanning the loaded assemblies
 * for concrete IAction implementations. Each type is keyed by its class name without the trailing
 * "Action", and types are filtered by the vendor's feature flags. GetActions exposes that registry
 * read-only. GetExecutableAction looks up a JSON action definition's type in the registry, creates
 * the action through the service provider with the customer and partition identifiers and the
 * parameters, applies the timeout and returns the action's executable form. Types in assemblies
 * loaded after the constructor runs are not found.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using ProtectorLibrary.Common.Linking;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.ACE.Parsers;
using ProtectorNet.ACE.Parsers.JsonActionPlanParser;
using ProtectorNet.ACE.Server;
using ProtectorNet.Alarm.Abstract;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CacheTools;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Controllers.Gen1.Auth;
using ProtectorNet.Controllers.Gen1.Receivers;
using ProtectorNet.Controllers.Gen1.Setup;
using ProtectorNet.Controllers.Gen1.Users;
using ProtectorNet.Database.SQL;
using ProtectorNet.Database.SQL.Abstract;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Email;
using ProtectorNet.Lang;
using ProtectorNet.Linking.NodeConfigurations;
using ProtectorNet.Linking.PanelCommunicator;
using ProtectorNet.Linking.Server;
using ProtectorNet.Lockset.Schlage.Common.Net.HID.Utilities;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.NCE;
using ProtectorNet.Notifications.Helpers;
using ProtectorNet.PanelChangeTracker.Abstract;
using ProtectorNet.Security;
using ProtectorNet.TaskManager;
using ProtectorNet.Utilities;
using Microsoft.FeatureManagement.Mvc;

namespace ProtectorNet.ACE
{
    public class ActionLocator : IActionLocator
    {
        private readonly ILogger<ActionLocator> _log;
        private readonly IServiceProvider _serviceProvider;
        /// <summary>
        /// Maps each short action name to its concrete type; it is filled once in the constructor
        /// and not changed afterwards.
        /// </summary>
        private readonly ReadOnlyDictionary<string, Type> _registeredActions;
        private readonly IVendorFeatures _vendorFeatures;

        public ActionLocator(IServiceProvider serviceProvider, ILogger<ActionLocator> log, IVendorFeatures vendorFeatures)
        {
            _serviceProvider = serviceProvider;
            _log = log;
            _vendorFeatures = vendorFeatures;

            var allTypes = AppDomain.CurrentDomain.GetAssemblies().SelectMany(x => x.GetTypes()).Where(x => typeof(IAction).IsAssignableFrom(x) && !x.IsInterface && !x.IsAbstract).Distinct();

            var newDic = new Dictionary<string, Type>();
            foreach (var action in allTypes)
            {
                // Cuts the name at the last "Action": SendEmailAction gives SendEmail, while
                // ActionRunner has the word at index 0, which fails the greater-than-zero test, so
                // it keeps its full name.
                var name = action.Name.LastIndexOf("Action") > 0 ? action.Name.Substring(0, action.Name.LastIndexOf("Action")) : action.Name;

                var actionFeatures = action.GetCustomAttribute<FeatureGateAttribute>();
                // A type with a FeatureGate attribute is skipped unless every feature name it
                // lists parses to a VendorFeatureFlags value that is set in the vendor's flags.
                if (actionFeatures != null && !actionFeatures.Features.All(e => _vendorFeatures.FeatureFlags.HasFlag(Enum.Parse<VendorFeatureFlags>(e))))
                {
                    continue;
                }

                // When two types give the same short name, the first one enumerated is kept and
                // later ones are dropped without a log entry.
                if (!newDic.ContainsKey(name)) newDic.Add(name, action);
            }


            _log.LogInformation($"Action locator initialized {newDic.Keys.Count} actions found");
            _log.LogDebug($"Located Actions: {string.Join(", ", newDic.Keys)}");

            // Wrapping the dictionary read-only makes write attempts through GetActions throw
            // instead of changing the registry.
            _registeredActions = new System.Collections.ObjectModel.ReadOnlyDictionary<string, Type>(newDic);

        }



        public IDictionary<string, Type> GetActions()
        {
            return _registeredActions;
        }

        public IExecutableAction GetExecutableAction(JSONAction actionDef, int customerId, int partitionId)
        {
            // A null parameter set becomes an empty dictionary, so the action's constructor never
            // receives null here.
            var actionParms = actionDef.Parameters ?? new Dictionary<string, object>();

            // The lookup uses the default case-sensitive comparison, so _Type must match a short
            // name exactly, for example SendEmail.
            if (!_registeredActions.Keys.Contains(actionDef._Type)) throw new Exception("Unknown Action " + actionDef._Type);
            var actionType = _registeredActions[actionDef._Type];
            // The four values passed here fill matching constructor parameters, and any other
            // constructor parameters are resolved from the container.
            if ((ActivatorUtilities.CreateInstance(_serviceProvider, actionType, new object[] { _serviceProvider, customerId, partitionId, actionParms }) is not IAction action)) throw new Exception("Could not materialize action " + actionDef._Type);
            // A missing timeout becomes -1.
            action.Timeout = actionDef.TimeOut ?? -1;

            return action.ToExecutable();
        }


    }
}
