/*
 * Turns the door chime of an alarm partition on or off as an automation step. The constructor
 * creates DoorChimeEnabledState next to the partition id that the base class makes. At run time
 * the bool is read from the context and the partition is loaded with its panel and server. The
 * command chosen by panel type then receives the chime state as a ToggleState.
 */
using Microsoft.EntityFrameworkCore;

namespace ProtectorNet.Alarm.RENBELIX.Actions;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommonActors;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.Alarm.Abstract;
using ProtectorNet.Alarm.Abstract.Interfaces;
using ProtectorNet.MultiTenant.Database;
using System.ComponentModel.DataAnnotations;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Lang;

[ActionCategory("Category_RENBELIX")]
[ActionDescription("DoorChimeAction_Name", "DoorChimeAction_Description")]
public class DoorChimeAction : PartitionActionBase
{
    public DoorChimeAction(ITenantDatabaseLocator dbLocator, IAlarmFactory alarmFactory, IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object> parameters) : base(dbLocator, alarmFactory, serviceProvider, customerId, partitionId, parameters)
    {
        // This is created before ParseParameters, so the variable exists when the parameters are
        // parsed.
        DoorChimeEnabledState = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<bool>>(serviceProvider);
        ParseParameters(parameters);
    }

    [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
    [SupportsBinding]
    [ParameterPriority(1)]
    [UIHints("foreignkey")]
    [ActionDescription("DoorChimeAction_DoorChimeEnabledState_Name", "DoorChimeAction_DoorChimeEnabledState_Description")]
    public PrimitiveActionVariable<bool> DoorChimeEnabledState { get; set; }

    public override bool SupportsTimeout => false;

    public override ActionExpense Expense => ActionExpense.Instant;

    public override bool SupportsFail => false;

    protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
    {
        return async (context) =>
        {
            await ValidateParameters(context);

            var alarmPartitionId = await AlarmPartitionId.GetValue(context);

            var state = await DoorChimeEnabledState.GetValue(context);

            using var dbContext = await _dbLocator.LocateDatabase(context.TenantId);

            var alarmPartition = await dbContext.AlarmPartitions
                .Include(e => e.AlarmPanel)
                .ThenInclude(e => e.AlarmServer)
                .FilterSoftDeleted()
                .Where(e => e.Id == alarmPartitionId)
                .FirstOrDefaultAsync();

            // An unknown or soft-deleted partition id gives an error result, and no panel call is
            // made.
            if(alarmPartition == null) return ActionResult.Error("Invalid Partition");

            var command = _alarmFactory.GetIxroViamand(alarmPartition.AlarmPanel.Type);

            // The bool maps to ToggleState, with true becoming On and false becoming Off. The step
            // therefore only ever passes one of these two explicit states to the panel.
            await command.SetDoorChimeStateAsync(alarmPartition.AlarmPanel, alarmPartition, state ? ToggleState.Activate : ToggleState.Deactivate);
            
            return ActionResult.Success();
        };
    }
}
