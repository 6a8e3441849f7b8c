/*
 * Finds every concrete IAction type in loaded ProtectorNet assemblies once, at construction. It keeps
 * those that pass the vendor feature and disabled-action filters under a short name, then builds
 * plan actions from that fixed map with the tenant, partition, parameters and timeout.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.Parsers;
using ProtectorNet.ACE.Server;
using ProtectorNet.CommonActors;

namespace ProtectorNet.ACE;

public class StubbedActionResult : IActionResult
{
    public object Item { get; set; }
}

public class ActionLocator : IActionLocator
{
    private readonly ILogger<ActionLocator> _log;
    private readonly IServiceProvider _serviceProvider;
    private readonly ReadOnlyDictionary<string, Type> _registeredActions;
    private readonly IVendorFeatures _vendorFeatures;
    private readonly ACELimitsConfig _aceLimits;

    public ActionLocator(IServiceProvider serviceProvider, ILogger<ActionLocator> log, IVendorFeatures vendorFeatures, ACELimitsConfig aceLimits)
    {
        _serviceProvider = serviceProvider;
        _log = log;
        _vendorFeatures = vendorFeatures;
        _aceLimits = aceLimits;

        var typesImpImIAction = AppDomain.CurrentDomain
            .GetAssemblies()
            .Where(e => e.FullName.StartsWith("ProtectorNet"))
            .SelectMany(x => x.GetTypes())
            .Where(x => typeof(IAction).IsAssignableFrom(x) && !x.IsInterface && !x.IsAbstract)
            .Distinct();

        var availableActions = new Dictionary<string, Type>();
        foreach (var _type in typesImpImIAction)
        {
            // Cuts the name at its last "Action", so "DoorOpenAction" becomes "DoorOpen" and
            // "SendActionLog" becomes "Send"; a name that starts with "Action" (index 0) or lacks
            // it is kept whole.
            var name = _type.Name.LastIndexOf("Action") > 0 
                    ? _type.Name.Substring(0, _type.Name.LastIndexOf("Action")) 
                    : _type.Name;

            var featureAtt =
                _type
                .GetCustomAttribute<Microsoft.FeatureManagement.Mvc.FeatureGateAttribute>();

            // Skips the type unless every feature named on its FeatureGate attribute is set in the
            // vendor flags; a feature name that is not in VendorFeatureFlags makes Enum.Parse
            // throw and stops construction.
            if (featureAtt != null && !featureAtt
                .Features
                .All(e => _vendorFeatures
                    .FeatureFlags
                    .HasFlag(System.Enum.Parse<VendorFeatureFlags>(e))))
            {
                continue;
            }

            // Disabled names are matched against the shortened name, ignoring case.
            if (aceLimits.DisabledActions is not null
                && aceLimits.DisabledActions.Any(e => 
                e.Equals(name, StringComparison.InvariantCultureIgnoreCase)))
            {
                continue;
            }

            // When two types shorten to the same name, the first one enumerated wins and later
            // ones are dropped silently.
            if (!availableActions.ContainsKey(name))
                availableActions.Add(name, _type);
        }

        _log.LogInformation($"Action locator initialized {availableActions.Keys.Count} actions found");
        _log.LogDebug("Located Actions: " + string.Join(", ", availableActions.Keys));

        _registeredActions = new ReadOnlyDictionary<string, Type>(availableActions);
    }

    public IDictionary<string, Type> GetActions()
    {
        return _registeredActions;
    }

    public IExecutableAction GetExecutableAction(JsonActionPlanParser.JSONAction actionDef, int customerId, int partitionId)
    {
        var parameters = actionDef.Parameters ?? new Dictionary<string, object>();

        // This lookup is case-sensitive, unlike the disabled-action filter.
        if (!_registeredActions.Keys.Contains(actionDef._Type))
            throw new Exception("Unknown Action " + actionDef._Type);

        var actionType = _registeredActions[actionDef._Type];
        // ActivatorUtilities matches serviceProvider, customerId, partitionId and parameters to
        // constructor parameters and resolves the rest from the container.
        var action =
            ActivatorUtilities
            .CreateInstance(_serviceProvider, actionType, _serviceProvider, customerId, partitionId, parameters) as IAction;

        if (action == null)
            throw new Exception("Could not materialize action " + actionDef._Type);

        action.Timeout = actionDef.TimeOut ?? -1;
        return action.ToExecutable();
    }
}
