/*
 * Disables a trigger chosen by an integer id through the data manager. The constructor creates the
 * TriggerId variable, gets the data manager and parses the parameters. The delegate validates the
 * parameters, reads the trigger id through the context and asks the data manager to disable it. A
 * true reply gives success, and anything else gives a silent not-found error.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.ACE.Server;
using ProtectorNet.Lang;
using Microsoft.Extensions.DependencyInjection;
using System.Threading.Tasks;

namespace ProtectorNet.Linking.Actions
{
    [ActionDescription("DisableTrigger_Name", "DisableTrigger_Description"), ActionCategory("Category_General")]
    public class DisableTriggerAction
            : ActionBase, IAction
    {
        private readonly ILinkingDataManager _linkingDataManager;

        public DisableTriggerAction(IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object> parameters)
            : base(serviceProvider, customerId, partitionId, parameters)
        {
            TriggerId = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<int>>(serviceProvider);
            _linkingDataManager = serviceProvider.GetRequiredService<ILinkingDataManager>();

            ParseParameters(parameters);
        }

        protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
        {
            return async (context) =>
            {
                await ValidateParameters(context, true);
                var triggerId = await TriggerId.GetValue(context);

                // The partition scope comes from PartitionId rather than context.PartitionId,
                // unlike the clear global variable action. A trigger in the context's partition is
                // only matched if the two ids agree.
                if (await _linkingDataManager.DisableTrigger(context.TenantId, PartitionId, triggerId))
                    return ActionResult.Success();

                // A false reply is always reported as "not found", even though the boolean cannot
                // say why the disable failed.
                var error = ActionResult.Error(new Exception($"Trigger {triggerId} not found to disable"));
                // The error is flagged silent, the same as a failed add in the add-user action.
                error.ErrorIsSilent = true;
                return error;
            };
        }

        public override ActionExpense Expense => ActionExpense.Low;

        public override bool SupportsFail => true;
        public override bool SupportsTimeout => false;
        /// <summary>
        /// SupportsSuccess is declared true alongside SupportsFail, so both outcomes are available
        /// from this action.
        /// </summary>
        public override bool SupportsSuccess => true;

        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [ParameterPriority(1, true)]
        [SupportsBinding]
        [UIHints("foreignkey")]
        [ActionDescription("DisableTrigger_TriggerId_Name", "DisableTrigger_TriggerId_Description")]
        public PrimitiveActionVariable<int> TriggerId { get; set; }
    }
}
