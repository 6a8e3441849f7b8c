/*
 * Reports the live state of one alarm partition without sending any panel command. The lambda
 * loads the partition and its panel from the tenant's database. It then asks the status tracker
 * for the partition's child entry under that panel. The stored record and the live entry are
 * merged into a GetAlarmPartitionDataActionResult.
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
[ActionDescription("GetAlarmPartitionData_Name", "GetAlarmPartitionData_Description")]
public class GetAlarmPartitionDataAction : PartitionActionBase
{
    /// <summary>
    /// This is the source of the live values. The stored name, enable flag and index come from the
    /// database instead.
    /// </summary>
    private readonly IStatusTracker _statusTracker;

    public GetAlarmPartitionDataAction(ITenantDatabaseLocator dbLocator, IAlarmFactory alarmFactory, IStatusTracker statusTracker, IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object> parameters) : base(dbLocator, alarmFactory, serviceProvider, customerId, partitionId, parameters)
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

            using var dbContext = await _dbLocator.LocateDatabase(context.TenantId);

            // Soft-deleted partitions are filtered out, so they end in the Invalid Partition
            // error, just like an unknown id.
            var alarmPartition = await dbContext.AlarmPartitions
                .Include(e => e.AlarmPanel)
                .FilterSoftDeleted()
                .Where(e => e.Id == alarmPartitionId)
                .FirstOrDefaultAsync();

            if(alarmPartition == null) return ActionResult.Error("Invalid Partition");

            // The tracker is addressed by a parent and child pair: the panel by its database id,
            // and the partition by its SystemIndex on that panel, not by the partition's database
            // id. An absent entry, or one that is not an AlarmPartitionStatusEntity, becomes null
            // through the as cast.
            var status = _statusTracker.GetChild(context.TenantId, StatusEntityCategory.AlarmPanel, alarmPartition.AlarmPanelId, StatusEntityCategory.AlarmPartition, alarmPartition.SystemIndex) as AlarmPartitionStatusEntity;

            // A null status is reported as Offline, so a partition with no live entry gives an
            // error instead of a result full of nulls.
            if(status == null) return ActionResult.Error("Offline");
            
            return ActionResult.Success(new GetAlarmPartitionDataActionResult(alarmPartition, status));
        };
    }
}

/// <summary>
/// Label, Enabled and SystemIndex come from the stored partition, and the other values come from
/// the live entry. The live fields are nullable, so a value the entry leaves null stays null here.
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
