/*
 * Waits for an output trigger that matches a configured output and set of trigger states. The
 * constructor creates the bindable State and OutputId variables before parsing the supplied
 * parameters into them. FilterFunction returns the predicate tested against each panel event and
 * trigger. That predicate drops non-output targets, resolves the site, output and drift values
 * from the context, runs the inherited common checks, and finally compares the state flags.
 */
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Lang;
using ProtectorNet.CommonActors;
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
    [ActionDescription(nameof(Lang.Linking.WaitForOutput_Name), nameof(Lang.Linking.WaitForOutput_Description))]
    public class WaitForOutputAction : WaitForTriggerActionBase, IAction
    {
        /// <summary>
        /// Required flag set; an output trigger matches only when all bits of its TriggerType are
        /// present here.
        /// </summary>
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        [SupportsBinding]
        [UIHints(UIHintsAttribute.Flag)]
        [ParameterPriority(6)]
        [ActionDescription(nameof(Lang.Linking.WaitForOutput_State_Name), nameof(Lang.Linking.WaitForOutput_State_Description))]
        public PrimitiveActionVariable<OutputTriggers> State { get; set; }

        [SupportsBinding]
        [UIHints(UIHintsAttribute.ForeignKey, UIHintsAttribute.Any)]
        [ParameterPriority(5)]
        [ActionDescription(nameof(Lang.Linking.WaitForOutput_OutputId_Name), nameof(Lang.Linking.WaitForOutput_OutputId_Description))]
        public PrimitiveActionVariable<int> OutputId { get; set; }

        public override ACETriggerType TriggerType => ACETriggerType.Output;

        public WaitForOutputAction(IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object?> parameters) : base(serviceProvider, customerId, partitionId, parameters)
        {
            State = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<OutputTriggers>>(serviceProvider);
            // ActivatorUtilities receives 0 as an explicit constructor argument for this variable.
            OutputId = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<int>>(serviceProvider, 0);

            // Runs after both variables exist, so parsing never sees a null State or OutputId.
            ParseParameters(parameters);
        }

        protected override Func<IPanelSession, IPanelEvent, DeviceTriggerBase, Task<bool>> FilterFunction(IActionContext context)
        {
            return async (session, panelEvent, target) =>
            {
                // Rejecting other trigger types first guarantees that the OutputTrigger casts
                // below succeed.
                if (target is not OutputTrigger) return false;

                int partId = context.PartitionId;
                int siteId = await SiteId.GetValue(context);
                int deviceId = await OutputId.GetValue(context); 

                // The state mask is evaluated only after the common checks succeed. Example: State
                // = A|B accepts a trigger of A, but rejects B|C because C is absent.
                if (ExecuteCommonChecks(session, panelEvent, target, partId, siteId, deviceId, await AllowedDrift.GetValue(context)))
                    if ((await State.GetValue(context) & ((OutputTrigger)target).TriggerType) == ((OutputTrigger)target).TriggerType)
                        return true;


                return false;
            };
        }
    }
}
