/*
 * Reports the configured and live state of one alarm partition. The execution function loads the
 * partition for the tenant, then asks the status tracker for the partition's status child under
 * its panel. If both exist, it returns a GetAlarmPartitionDataActionResult that merges the
 * database fields (name, enable flag, system index) with the live status flags. No command is sent
 * to the panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using ProtectorNet.ACE.Abstract;
using ProtectorNet.Alarm.Abstract;
using ProtectorNet.Alarm.Abstract.Enums;
using ProtectorNet.Alarm.Abstract.Interfaces;
using ProtectorNet.Alarm.Abstract.Status;
using ProtectorNet.Db.Alarm;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.StatusManager.Abstract;

using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace ProtectorNet.Alarm.RENBELIX.Actions
{
    [ActionCategory("Category_RENBELIX", false)]
    [ActionDescription("GetAlarmPartitionData_Name", "GetAlarmPartitionData_Description", false)]
    public class GetAlarmPartitionDataAction : PartitionActionBase
    {
        /// <summary>
        /// Source of live status, supplied through the constructor next to the base dependencies.
        /// </summary>
        private readonly IStatusTracker _statusTracker;

        public GetAlarmPartitionDataAction(ITenantDatabaseLocator dbLocator, IAlarmFactory alarmFactory, IStatusTracker statusTracker, IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object> parameters)
            : base(dbLocator, alarmFactory, serviceProvider, customerId, partitionId, parameters)
        {
            _statusTracker = statusTracker;

            ParseParameters(parameters);
        }

        public override bool SupportsTimeout { get => false; }
        public override ActionExpense Expense => ActionExpense.Low;
        public override bool SupportsFail => false;

        protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
        {
            return async (context) =>
            {
                await ValidateParameters(context, true);

                var alarmPartitionId = await AlarmPartitionId.GetValue(context);

                using var dbContext = await _dbLocator.LocateDatabase(context.TenantId);
                var alarmPartition = await dbContext.AlarmPartitions.Include(e => e.AlarmPanel).FilterSoftDeleted().Where(e => e.Id == alarmPartitionId).FirstOrDefaultAsync();
                if (alarmPartition == null) return ActionResult.Error("Invalid Partition");

                // The child is keyed by the panel id and the partition's SystemIndex, not its
                // database Id: a partition with Id 42 and SystemIndex 3 on panel 7 is looked up as
                // child 3 of panel 7.
                var status = _statusTracker.GetChild(context.TenantId, StatusEntityCategory.AlarmPanel, alarmPartition.AlarmPanelId, StatusEntityCategory.AlarmPartition, alarmPartition.SystemIndex) as AlarmPartitionStatusEntity;
                // The as cast also yields null when a child exists but is not an
                // AlarmPartitionStatusEntity, so that case is reported as Offline too.
                if (status == null) return ActionResult.Error("Offline");

                return ActionResult.Success(new GetAlarmPartitionDataActionResult(alarmPartition, status));
            };
        }
    }

    /// <summary>
    /// Snapshot passed back as the action's result; the constructor copies each value, so later
    /// changes to the status object are not reflected here.
    /// </summary>
    public class GetAlarmPartitionDataActionResult : IActionResult
    {
        public GetAlarmPartitionDataActionResult(AlarmPartition partition, AlarmPartitionStatusEntity statusEntity)
        {
            Label = partition.Name;
            Enabled = partition.Enable;
            SystemIndex = partition.SystemIndex;

            Armed = statusEntity.Armed;
            AlarmSource = statusEntity.AlarmSource;
            Alarm = statusEntity.Alarm;
            Ready = statusEntity.Ready;
            Trouble = statusEntity.Trouble;
            Bypassed = statusEntity.Bypassed;
            Busy = statusEntity.Busy;
        }

        /// <summary>
        /// The status flags are nullable and copied unchanged, so a null in the status entity stays
        /// null in the result.
        /// </summary>
        public AlarmArmState? Armed { get; set; }
        public AlarmSource? AlarmSource { get; set; }
        public bool? Alarm { get; set; }
        public bool? Ready { get; set; }
        public bool? Trouble { get; set; }
        public bool? Bypassed { get; set; }
        public bool? Busy { get; set; }

        public int SystemIndex { get; set; }
        public bool Enabled { get; set; }
        public string Label { get; set; }
    }
}
