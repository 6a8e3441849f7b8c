/*
 * Clears the recorded changes for the partition found from the action context in the panel change
 * tracker. This is the counterpart of the activate action. The constructor wiring is the same, and
 * the execution delegate validates the parameters, finds the partition and returns a
 * partition-not-found error if it is missing. Otherwise it clears the changes and succeeds. No
 * parameter properties are declared.
 */
using System;
using System.Collections.Generic;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.Server;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.PanelChangeTracker;
using System.Threading.Tasks;

namespace ProtectorNet.Linking.Actions
{
    [ActionDescription("CancelChangeTracker_Name", "CancelChangeTracker_Description"), ActionCategory("Category_Panel")]
    public class CancelChangeTrackerAction
            : ActionBase, IAction
    {
        private readonly ILinkingDataManager _linkingDataManager;
        private readonly IPanelChangeTracker _panelChangeTracker;

        public CancelChangeTrackerAction(IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object> parameters)
            : base(serviceProvider, customerId, partitionId, parameters)
        {
            _linkingDataManager = serviceProvider.GetRequiredService<ILinkingDataManager>();
            _panelChangeTracker = serviceProvider.GetRequiredService<IPanelChangeTracker>();
            ParseParameters(parameters);
        }

        protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
        {
            return async (context) =>
            {
                await ValidateParameters(context, true);

                var partition = await _linkingDataManager.FindPartition(context);
                // If the lookup returns null, the run stops here, so ClearChanges never receives a
                // null partition.
                if (partition == null)
                    return ActionResult.Error(Validation.PartitionNotFound);

                // The partition's own CustomerId and Id decide which change records are cleared,
                // not the ids held by the action.
                await _panelChangeTracker.ClearChanges(context.TenantId, partition.CustomerId, partition.Id);

                return ActionResult.Success();
            };
        }

        public override ActionExpense Expense => ActionExpense.Low;

        public override bool SupportsFail => true;
        public override bool SupportsTimeout => false;
    }
}
