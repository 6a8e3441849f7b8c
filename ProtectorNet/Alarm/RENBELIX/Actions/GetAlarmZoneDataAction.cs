/*
 * Reports the configured and live state of one alarm zone. The execution function reads the bound
 * partition and zone ids, loads the zone with its panel, confirms the partition exists, and
 * fetches the zone's status child from the status tracker under the zone's panel. When all three
 * are found, it returns a GetAlarmZoneDataActionResult built from the zone's name and system index
 * plus its live status flags. Any missing piece ends with an error result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using ProtectorNet.ACE.Abstract;
using ProtectorNet.Alarm.Abstract;
using ProtectorNet.Alarm.Abstract.Enums;
using ProtectorNet.Alarm.Abstract.Status;
using ProtectorNet.Db.Alarm;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.StatusManager.Abstract;

using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace ProtectorNet.Alarm.RENBELIX.Actions
{
    [ActionCategory("Category_RENBELIX", false)]
    [ActionDescription("GetAlarmZoneData_Name", "GetAlarmZoneData_Description", false)]
    public class GetAlarmZoneDataAction : ZoneActionBase
    {
        private readonly IStatusTracker _statusTracker;

        public GetAlarmZoneDataAction(ITenantDatabaseLocator dbLocator, IAlarmFactory alarmFactory, IStatusTracker statusTracker, IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object> parameters)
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
                var alarmZoneId = await AlarmZoneId.GetValue(context);

                using var dbContext = await _dbLocator.LocateDatabase(context.TenantId);
                // Include loads the panel so that alarmZone.AlarmPanel.Id can be read below;
                // without it, this query would not populate the navigation.
                var alarmZone = await dbContext.AlarmZones.Include(e => e.AlarmPanel).FilterSoftDeleted().Where(e => e.Id == alarmZoneId).FirstOrDefaultAsync();
                // The zone is checked before the partition, so when both ids are wrong the error
                // reported is Invalid Zone.
                if (alarmZone == null) return ActionResult.Error("Invalid Zone");

                // The partition is only checked to exist, so no Include is needed.
                var alarmPartition = await dbContext.AlarmPartitions.FilterSoftDeleted().Where(e => e.Id == alarmPartitionId).FirstOrDefaultAsync();
                if (alarmPartition == null) return ActionResult.Error("Invalid Partition");

                // The status key uses the zone's panel id with the zone's SystemIndex.
                var status = _statusTracker.GetChild(context.TenantId, StatusEntityCategory.AlarmPanel, alarmZone.AlarmPanel.Id, StatusEntityCategory.AlarmZone, alarmZone.SystemIndex) as AlarmZoneStatusEntity;
                // As in the partition action, the as cast turns a missing child, or a child of
                // another type, into Offline.
                if (status == null) return ActionResult.Error("Offline");

                return ActionResult.Success(new GetAlarmZoneDataActionResult(alarmZone, status));
            };
        }
    }

    /// <summary>
    /// Snapshot of one zone returned as the action's result; unlike the partition result, it
    /// carries no enable flag.
    /// </summary>
    public class GetAlarmZoneDataActionResult : IActionResult
    {
        /// <summary>
        /// Only Name and SystemIndex come from the zone entity; every other property is copied
        /// unchanged from the status entity, nulls included.
        /// </summary>
        public GetAlarmZoneDataActionResult(AlarmZone zone, AlarmZoneStatusEntity status)
        {
            Label = zone.Name;
            SystemIndex = zone.SystemIndex;

            Open = status.Open;
            Bypass = status.Bypass;
            BypassEnable = status.BypassEnable;
            Tamper = status.Tamper;
            LowBattery = status.LowBattery;
            Fault = status.Fault;
            Alarm = status.Alarm;
            AlarmSource = status.AlarmSource;
        }

        public bool? Open { get; set; }
        public bool? Bypass { get; set; }
        public bool? BypassEnable { get; set; }
        public bool? Tamper { get; set; }
        public bool? LowBattery { get; set; }
        public bool? Fault { get; set; }
        public bool? Alarm { get; set; }
        public AlarmSource? AlarmSource { get; set; }
        public int SystemIndex { get; set; }
        public string Label { get; set; }
    }
}
