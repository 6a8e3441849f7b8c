/*
 * Waits for a panel trigger that matches a configured panel and set of trigger states. The
 * constructor creates the bindable State and PanelId variables before parsing the parameters into
 * them. FilterFunction returns the predicate applied to each panel event and trigger. That
 * predicate rejects non-panel targets, resolves the site, panel and drift values, runs the
 * inherited common checks, and then tests the state flags.
 */
using ProtectorNet.CommonActors;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Lang;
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
    /// <summary>
    /// Unlike the other wait actions here, the category is the literal "Triggers" rather than a
    /// resource key name.
    /// </summary>
    [ActionCategory("Triggers")]
    [ActionDescription(nameof(Lang.Linking.WaitForPanel_Name), nameof(Lang.Linking.WaitForPanel_Description))]
    public class WaitForPanelAction : WaitForTriggerActionBase, IAction
    {
        /// <summary>
        /// Uses the default validation message; a trigger matches only if all bits of its
        /// TriggerType are set in State.
        /// </summary>
        [Required]
        [SupportsBinding]
        [UIHints(UIHintsAttribute.Flag)]
        [ParameterPriority(6)]
        [ActionDescription(nameof(Lang.Linking.WaitForPanel_State_Name), nameof(Lang.Linking.WaitForPanel_State_Description))]
        public PrimitiveActionVariable<PanelTriggers> State { get; set; }

        [SupportsBinding]
        [UIHints(UIHintsAttribute.ForeignKey, UIHintsAttribute.Any)]
        [ParameterPriority(5)]
        [ActionDescription(nameof(Lang.Linking.WaitForPanel_PanelId_Name), nameof(Lang.Linking.WaitForPanel_PanelId_Description))]
        public PrimitiveActionVariable<int> PanelId { get; set; }

        public override ACETriggerType TriggerType => ACETriggerType.Panel;

        public WaitForPanelAction(IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object?> parameters) : base(serviceProvider, customerId, partitionId, parameters)
        {
            State = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<PanelTriggers>>(serviceProvider);
            // Created with no explicit constructor argument, unlike the id variables of the other
            // wait actions.
            PanelId = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<int>>(serviceProvider);


            ParseParameters(parameters);
        }

        protected override Func<IPanelSession, IPanelEvent, DeviceTriggerBase, Task<bool>> FilterFunction(IActionContext context)
        {
            return async (session, panelEvent, target) =>
            {
                // Non-panel targets are rejected first, so the PanelTrigger casts below always
                // succeed.
                if (target is not PanelTrigger) return false;

                int partId = context.PartitionId;
                int siteId = await SiteId.GetValue(context);
                int deviceId = await PanelId.GetValue(context);

                // State is read only after the common checks pass; for example, State = A|B
                // rejects a trigger of A|C.
                if (ExecuteCommonChecks(session, panelEvent, target, partId, siteId, deviceId, await AllowedDrift.GetValue(context)))
                    if ((await State.GetValue(context) & ((PanelTrigger)target).TriggerType) == ((PanelTrigger)target).TriggerType)
                        return true;


                return false;
            };
        }
    }
}
