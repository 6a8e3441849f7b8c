/*
 * Bypasses or restores one alarm zone as an automation step. At run time the lambda from
 * BuildExecutionFunction reads the partition id, zone id and Flag from the action context. It then
 * loads the zone, with its panel and server, and the partition from the tenant's database. All
 * three go to the command object that the alarm factory returns for the panel type. A missing zone
 * or partition ends the step with an error result rather than an exception.
 */
using Microsoft.EntityFrameworkCore;

namespace ProtectorNet.Alarm.RENBELIX.Actions;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.Alarm.Abstract;
using ProtectorNet.MultiTenant.Database;
using System.ComponentModel.DataAnnotations;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Lang;

[ActionCategory("Category_RENBELIX")]
[ActionDescription("Bypass_Name", "Bypass_Description")]
public class BypassAction : ZoneActionBase
{
    public BypassAction(ITenantDatabaseLocator dbLocator, IAlarmFactory alarmFactory, IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object> parameters) : base(dbLocator, alarmFactory, serviceProvider, customerId, partitionId, parameters)
    {
        // Flag is created before ParseParameters runs, so the variable is not null when the
        // parameters are parsed.
        Flag = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<bool>>(serviceProvider);
        ParseParameters(parameters);
    }

    [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
    [SupportsBinding]
    [ParameterPriority(1)]
    [UIHints("any")]
    [ActionDescription("Bypass_Flag_Name", "Bypass_Flag_Description")]
    public PrimitiveActionVariable<bool> Flag { get; set; }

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
            // The bool is passed straight through as the bypass state to BypassZoneAsync; the
            // panel command decides what true and false do.
            var bypassState = await Flag.GetValue(context);

            using var dbContext = await _dbLocator.LocateDatabase(context.TenantId);

            // Include and ThenInclude load the panel and its server in the same query, so
            // alarmZone.AlarmPanel is populated for the factory lookup. Soft-deleted zones are
            // filtered out, so a deleted zone gets the Invalid Zone error.
            var alarmZone = await dbContext.AlarmZones
                .Include(e => e.AlarmPanel)
                .ThenInclude(e => e.AlarmServer)
                .FilterSoftDeleted()
                .Where(e => e.Id == alarmZoneId)
                .FirstOrDefaultAsync();

            if(alarmZone == null) return ActionResult.Error("Invalid Zone");

            var alarmPartition = await dbContext.AlarmPartitions
                .FilterSoftDeleted()
                .Where(e => e.Id == alarmPartitionId)
                .FirstOrDefaultAsync();

            if(alarmPartition == null) return ActionResult.Error("Invalid Partition");

            var command = _alarmFactory.GetIxroViamand(alarmZone.AlarmPanel.Type);

            await command.BypassZoneAsync(alarmZone.AlarmPanel, alarmPartition, alarmZone, bypassState);

            return ActionResult.Success();
        };
    }
}
