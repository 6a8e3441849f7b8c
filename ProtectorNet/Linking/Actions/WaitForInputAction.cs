/*
 * Waits for an input trigger that matches a configured input and set of trigger states. The
 * constructor creates the bindable State and InputId variables before parsing the supplied
 * parameters into them. FilterFunction returns the predicate tested against each panel event and
 * trigger. That predicate drops non-input targets, resolves the site, input and drift values from
 * the context, runs the inherited common checks, and finally compares the state flags.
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
    [ActionDescription(nameof(Lang.Linking.WaitForInput_Name), nameof(Lang.Linking.WaitForInput_Description))]
    public class WaitForInputAction : WaitForTriggerActionBase, IAction
    {
        /// <summary>
        /// Required flag set; an input trigger matches only when all bits of its TriggerType are
        /// present here.
        /// </summary>
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        [SupportsBinding]
        [UIHints(UIHintsAttribute.Flag)]
        [ParameterPriority(6)]
        [ActionDescription(nameof(Lang.Linking.WaitForInput_State_Name), nameof(Lang.Linking.WaitForInput_State_Description))]
        public PrimitiveActionVariable<InputTriggers> State { get; set; }

        [SupportsBinding]
        [UIHints(UIHintsAttribute.ForeignKey, UIHintsAttribute.Any)]
        [ParameterPriority(5)]
        [ActionDescription(nameof(Lang.Linking.WaitForInput_InputId_Name), nameof(Lang.Linking.WaitForInput_InputId_Description))]
        public PrimitiveActionVariable<int> InputId { get; set; }

        public override ACETriggerType TriggerType => ACETriggerType.Input;

        public WaitForInputAction(IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object?> parameters) : base(serviceProvider, customerId, partitionId, parameters)
        {
            State = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<InputTriggers>>(serviceProvider);
            // ActivatorUtilities receives 0 as an explicit constructor argument for this variable.
            InputId = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<int>>(serviceProvider, 0);

            // Runs after both variables exist, so parsing never sees a null State or InputId.
            ParseParameters(parameters);
        }

        protected override Func<IPanelSession, IPanelEvent, DeviceTriggerBase, Task<bool>> FilterFunction(IActionContext context)
        {
            return async (session, panelEvent, target) =>
            {
                // Rejecting other trigger types first guarantees that the InputTrigger casts below
                // succeed.
                if (target is not InputTrigger) return false;

                int partId = context.PartitionId;
                int siteId = await SiteId.GetValue(context);
                int deviceId = await InputId.GetValue(context); 

                // The state mask is evaluated only after the common checks succeed. Example: State
                // = A|B accepts a trigger of B, but rejects A|C because C is absent.
                if (ExecuteCommonChecks(session, panelEvent, target, partId, siteId, deviceId, await AllowedDrift.GetValue(context)))
                    if ((await State.GetValue(context) & ((InputTrigger)target).TriggerType) == ((InputTrigger)target).TriggerType)
                        return true;


                return false;
            };
        }
    }
}
