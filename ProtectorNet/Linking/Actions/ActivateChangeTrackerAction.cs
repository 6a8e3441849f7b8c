/*
 * Marks the partition found from the action context as changed in the panel change tracker. The
 * constructor takes the data manager and the tracker from the service provider, then parses the
 * parameters. The execution delegate validates the parameters, looks up the partition, and then
 * either returns a partition-not-found error or records the change and succeeds. The action
 * declares no parameter properties of its own.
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
    [ActionDescription("ActivateChangeTracker_Name", "ActivateChangeTracker_Description"), ActionCategory("Category_Panel")]
    public class ActivateChangeTrackerAction
        : ActionBase, IAction
    {
        private readonly ILinkingDataManager _linkingDataManager;
        private readonly IPanelChangeTracker _panelChangeTracker;

        public ActivateChangeTrackerAction(IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object> parameters)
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
                // If no partition is found, the run ends with an error before the tracker is
                // called, so nothing is marked.
                if (partition == null)
                    return ActionResult.Error(Validation.PartitionNotFound);

                // The whole partition object is passed here, while the cancel action passes its
                // customer id and partition id separately.
                await _panelChangeTracker.MarkAsChanged(context.TenantId, partition);

                return ActionResult.Success();
            };
        }

        public override ActionExpense Expense => ActionExpense.Low;

        public override bool SupportsFail => true;
        public override bool SupportsTimeout => false;
    }
}
