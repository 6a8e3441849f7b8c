/*
 * Reports the live state of one alarm zone. The lambda loads the zone with its panel, and the
 * partition, from the tenant's database. If either is missing or soft-deleted, it fails with an
 * error result. It then fetches the zone's live status entry from the status tracker and copies
 * stored and live fields into a GetAlarmZoneDataActionResult. The partition is only checked to
 * exist; the zone's own panel keys the tracker lookup.
 */
using Microsoft.EntityFrameworkCore;

namespace ProtectorNet.Alarm.RENBELIX.Actions;

using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.Alarm.Abstract;
using ProtectorNet.MultiTenant.Database;

using ProtectorNet.Alarm.Abstract.Enums;
using ProtectorNet.Alarm.Abstract.Status;
using ProtectorNet.Db.Alarm;
using ProtectorNet.StatusManager.Abstract;

[ActionCategory("Category_RENBELIX")]
[ActionDescription("GetAlarmZoneData_Name", "GetAlarmZoneData_Description")]
public class GetAlarmZoneDataAction : ZoneActionBase
{
    private readonly IStatusTracker _statusTracker;

    public GetAlarmZoneDataAction(ITenantDatabaseLocator dbLocator, IAlarmFactory alarmFactory, IStatusTracker statusTracker, IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object> parameters) : base(dbLocator, alarmFactory, serviceProvider, customerId, partitionId, parameters)
    {
        _statusTracker = statusTracker;
        ParseParameters(parameters);
    }

    public override bool SupportsTimeout => false;

    public override ActionExpense Expense => ActionExpense.Instant;

    public override bool SupportsFail => false;

    protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
    {
        return async (context) =>
        {
            await ValidateParameters(context);

            var alarmPartitionId = await AlarmPartitionId.GetValue(context);
            var alarmZoneId = await AlarmZoneId.GetValue(context);

            using var dbContext = await _dbLocator.LocateDatabase(context.TenantId);

            var alarmZone = await dbContext.AlarmZones
                .Include(e => e.AlarmPanel)
                .FilterSoftDeleted()
                .Where(e => e.Id == alarmZoneId)
                .FirstOrDefaultAsync();

            // A soft-deleted zone is filtered out by the query above, so it is reported here as
            // Invalid Zone.
            if(alarmZone == null) return ActionResult.Error("Invalid Zone");

            var alarmPartition = await dbContext.AlarmPartitions
                .FilterSoftDeleted()
                .Where(e => e.Id == alarmPartitionId)
                .FirstOrDefaultAsync();

            if(alarmPartition == null) return ActionResult.Error("Invalid Partition");

            // The parent key is the Id of the zone's own panel and the child key is the zone's
            // SystemIndex. For example, a zone with SystemIndex 5 on panel 12 is looked up as
            // panel 12, zone 5. An entry of another type makes the as cast yield null.
            var status = _statusTracker.GetChild(context.TenantId, StatusEntityCategory.AlarmPanel, alarmZone.AlarmPanel.Id, StatusEntityCategory.AlarmZone, alarmZone.SystemIndex) as AlarmZoneStatusEntity;

            // With no live entry the step fails as Offline instead of returning stored data alone.
            if(status == null) return ActionResult.Error("Offline");
            
            return ActionResult.Success(new GetAlarmZoneDataActionResult(alarmZone, status));
        };
    }
}

/// <summary>
/// Label and SystemIndex come from the stored zone, and the nullable flags and AlarmSource come
/// from the live entry. Unlike the partition result, this one has no Enabled field.
/// </summary>
public class GetAlarmZoneDataActionResult : IActionResult
{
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
