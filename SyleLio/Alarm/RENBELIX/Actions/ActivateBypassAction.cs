/*
 * Automation action that sets the bypass flag of one alarm zone within a partition. At run time it
 * validates its parameters, resolves the partition id, zone id and bypass flag from the action
 * context, loads both rows from the tenant database, skipping soft-deleted ones, and hands them to
 * the alarm command for the zone's panel type. A missing zone or partition ends in an error
 * result, and success is returned only after the command has been awaited.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.Alarm.Abstract;
using ProtectorNet.Db;
using ProtectorNet.ACE;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Db.Alarm;

namespace ProtectorNet.Alarm.RENBELIX.Actions;

[ActionCategory("Category_RENBELIX")]
[ActionDescription("ActivateBypass_Name", "ActivateBypass_Description")]
public class ActivateBypassAction : ZoneActionBase
{
    public ActivateBypassAction(
            ITenantDatabaseLocator dbLocator,
            IAlarmFactory alarmFactory,
            IServiceProvider serviceProvider,
            int customerId,
            int partitionId,
            Dictionary<string, object> parameters) : base(dbLocator, alarmFactory, serviceProvider, customerId, partitionId, parameters)
    {
        // The bypass variable is created before ParseParameters is called, so it exists when the
        // parameter values are read into the action.
        ZoneAttributesBypassEnable = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<bool>>(serviceProvider);
        ParseParameters(parameters);
    }

    [Required(ErrorMessageResourceName = nameof(ProtectorNet.Lang.Validation.AttributeRequired), ErrorMessageResourceType = typeof(ProtectorNet.Lang.Validation))]
    [ParameterPriority(1, true)]
    [SupportsBinding]
    [UIHints("any")]
    [ActionDescription("ActivateBypass_ZoneAttributesBypassEnable_Name", "ActivateBypass_ZoneAttributesBypassEnable_Description")]
    public PrimitiveActionVariable<bool> ZoneAttributesBypassEnable { get; set; }

    public override bool SupportsTimeout => false;

    public override ActionExpense Expense => ActionExpense.Medium;

    public override bool SupportsFail => false;

    protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
        => (async context =>
        {
            // Parameters are checked before any value is read, so bad bindings stop the action
            // before the database is opened.
            await ValidateParameters(context, true);
            var alarmPartitionId = await AlarmPartitionId.GetValue(context);
            var alarmZoneId = await AlarmZoneId.GetValue(context);
            var bypassState = await ZoneAttributesBypassEnable.GetValue(context);
            using var dbContext = (await _dbLocator.LocateDatabase(context.TenantId));
            // The zone is loaded with its panel and that panel's server, since the command is
            // chosen by the panel type and is given the panel.
            var alarmZone = await dbContext.AlarmZones.Include(e => e.AlarmPanel).ThenInclude(e => e.AlarmServer)
                  .FilterSoftDeleted()
                  .Where(e => e.Id == alarmZoneId)
                  .FirstOrDefaultAsync();
            if (alarmZone == null)
            {
                return ActionResult.Error("Invalid Zone");
            }
            var alarmPartition = await dbContext.AlarmPartitions
                  .FilterSoftDeleted()
                  .Where(e => e.Id == alarmPartitionId)
                  .FirstOrDefaultAsync();
            if (alarmPartition == null)
            {
                return ActionResult.Error("Invalid Partition");
            }
            // The command comes from the panel type of the zone, not a fixed RENBELIX type, so a zone
            // on another panel type goes to that type's command.
            var command = _alarmFactory.GetIxroViamand(alarmZone.AlarmPanel.Type);
            await command.SetZoneBypassEnableAsync(alarmZone.AlarmPanel, alarmPartition, alarmZone, bypassState);
            return ActionResult.Success();
        });

}
