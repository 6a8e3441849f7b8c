/*
 * Waits for a floor trigger that matches a configured floor and set of trigger states. The
 * constructor creates the bindable State and FloorId variables and then parses the supplied
 * parameters into them. FilterFunction returns the predicate applied to each panel event and
 * trigger. That predicate rejects non-floor targets, resolves the site, floor and drift values
 * from the context, runs the inherited common checks, and only then tests the state flags.
 */
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Lang;
using ProtectorNet.CommonActors;
using Microsoft.FeatureManagement.Mvc;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Linking.Triggers;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using ProtectorNet.ACE.ActionVariables;

namespace ProtectorNet.Linking.Actions
{
    [ActionCategory(nameof(Lang.Linking.Category_Triggers))]
    [ActionDescription(nameof(Lang.Linking.WaitForFloor_Name), nameof(Lang.Linking.WaitForFloor_Description))]
    [FeatureGate(VendorFeatureFlags.Elevators)]
    public class WaitForFloorAction : WaitForTriggerActionBase, IAction
    {
        /// <summary>
        /// Required flag set; a trigger matches only if every bit of its TriggerType is also set
        /// here.
        /// </summary>
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        [SupportsBinding]
        [UIHints(UIHintsAttribute.Flag)]
        [ParameterPriority(6)]
        [ActionDescription(nameof(Lang.Linking.WaitForFloor_State_Name), nameof(Lang.Linking.WaitForFloor_State_Description))]
        public PrimitiveActionVariable<FloorTriggers> State { get; set; }

        [SupportsBinding]
        [UIHints(UIHintsAttribute.ForeignKey, UIHintsAttribute.Any)]
        [ParameterPriority(5)]
        [ActionDescription(nameof(Lang.Linking.WaitForFloor_FloorId_Name), nameof(Lang.Linking.WaitForFloor_FloorId_Description))]
        public PrimitiveActionVariable<int> FloorId { get; set; }

        public override ACETriggerType TriggerType => ACETriggerType.Floor;

        public WaitForFloorAction(IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object?> parameters) : base(serviceProvider, customerId, partitionId, parameters)
        {
            State = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<FloorTriggers>>(serviceProvider);
            // The 0 is passed to ActivatorUtilities as an explicit constructor argument for the
            // variable.
            FloorId = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<int>>(serviceProvider, 0);

            // Called after both variables are assigned, so neither property is null while the
            // parameters are parsed.
            ParseParameters(parameters);
        }

        protected override Func<IPanelSession, IPanelEvent, DeviceTriggerBase, Task<bool>> FilterFunction(IActionContext context)
        {
            return async (session, panelEvent, target) =>
            {
                // Non-floor targets fail first, so the FloorTrigger casts below always succeed.
                if (target is not FloorTrigger) return false;

                int partId = context.PartitionId;
                int siteId = await SiteId.GetValue(context);
                int deviceId = await FloorId.GetValue(context);

                // State is only read once the common checks pass. Example: with State = A|B, a
                // trigger of A matches, but a trigger of A|C fails because C is not set in State.
                if (ExecuteCommonChecks(session, panelEvent, target, partId, siteId, deviceId, await AllowedDrift.GetValue(context)))
                    if ((await State.GetValue(context) & ((FloorTrigger)target).TriggerType) == ((FloorTrigger)target).TriggerType)
                        return true;


                return false;
            };
        }
    }
}
