/*
 * Asks the linking data manager to purge notifications for the run's tenant and the action's
 * customer, passing a day count resolved from the parameters. The manager's boolean answer becomes
 * either success or a generic error.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.ACE.Server;
using ProtectorNet.Lang;
using Microsoft.Extensions.DependencyInjection;
using Enums = ProtectorNet.ACE.Enums;

#endregion

namespace ProtectorNet.Linking.Actions
{
    [ActionCategory("Category_General")]
    [ActionDescription("PurgeNotifications_Name", "PurgeNotifications_Description")]
    public class PurgeNotificationsAction : ActionBase, IAction
    {

        private readonly ILinkingDataManager _linkingDataManager;

        public PurgeNotificationsAction(IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object> parameters)
			: base(serviceProvider, customerId, partitionId, parameters)
		{
			// GetRequiredService throws when no manager is registered, so construction fails early
			// instead of at run time.
			_linkingDataManager = serviceProvider.GetRequiredService<ILinkingDataManager>();

			DaystoPurge = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<int>>(serviceProvider);

			// Comes after DaystoPurge is created, so the variable is in place when the parameters
			// are parsed.
			ParseParameters(parameters);
		}

        protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
        {
            return (async context =>
            {
                await ValidateParameters(context);

                int daysToPurge = await DaystoPurge.GetValue(context);

                // The tenant comes from the run's context, while the customer is the one fixed at
                // construction; how the day count is applied is left to the manager.
                if (await _linkingDataManager.PurgeNotifications(context.TenantId, CustomerId, daysToPurge))
                    return ActionResult.Success();

                // Unlike the failures of the group removal and custom field actions, this failure
                // is not marked silent.
                return ActionResult.Error(new Exception($"Failed to Purge Notifications"));
            });
        }

        #region Action Variables

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [ParameterPriority(1)]
        [SupportsBinding]
        [ActionDescription("PurgeNotifications_DaystoPurge_Name", "PurgeNotifications_DaystoPurge_Description")]
        public PrimitiveActionVariable<int> DaystoPurge { get; set; }

        #endregion

        public override ActionExpense Expense => ActionExpense.MEDIUM;

        #region Overrides

        public override bool SupportsFail => true;
		public override bool SupportsTimeout => false;

		#endregion
	}
}
