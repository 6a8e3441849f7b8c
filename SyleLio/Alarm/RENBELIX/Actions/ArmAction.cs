/*
 * Automation action that arms one alarm partition in a chosen arm state. When run it validates its
 * parameters, resolves the partition id and the requested state from the context, and loads the
 * partition with its panel and server, skipping soft-deleted rows. The command for that panel's
 * type then arms the partition; a missing partition gives an error result, and success follows
 * only once the command has been awaited.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.Alarm.Abstract;
using ProtectorNet.Alarm.Abstract.Enums;
using ProtectorNet.Db;
using ProtectorNet.ACE;
using ProtectorNet.MultiTenant.Database;

namespace ProtectorNet.Alarm.RENBELIX.Actions;

[ActionCategory("Category_RENBELIX")]
[ActionDescription("Arm_Name", "Arm_Description")]
public class ArmAction : PartitionActionBase
{
    public ArmAction(
            ITenantDatabaseLocator dbLocator,
            IAlarmFactory alarmFactory,
            IServiceProvider serviceProvider,
            int customerId,
            int partitionId,
            Dictionary<string, object> parameters) : base(dbLocator, alarmFactory, serviceProvider, customerId, partitionId, parameters)
    {
        // The state variable exists before ParseParameters is called, so the parsed parameters
        // have a target.
        PartitionArmedState = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<AlarmArmState>>(serviceProvider);
        ParseParameters(parameters);
    }

    [Required(ErrorMessageResourceName = nameof(ProtectorNet.Lang.Validation.AttributeRequired), ErrorMessageResourceType = typeof(ProtectorNet.Lang.Validation))]
    [ParameterPriority(1, true)]
    [SupportsBinding]
    [UIHints("foreignkey")]
    [ActionDescription("Arm_PartitionArmedState_Name", "Arm_PartitionArmedState_Description")]
    public PrimitiveActionVariable<AlarmArmState> PartitionArmedState { get; set; }

    public override bool SupportsTimeout => false;

    public override ActionExpense Expense => ActionExpense.Medium;

    public override bool SupportsFail => false;

    protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
        => (async context =>
        {
            await ValidateParameters(context, true);
            var alarmPartitionId = await AlarmPartitionId.GetValue(context);
            var state = await PartitionArmedState.GetValue(context);
            using var dbContext = (await _dbLocator.LocateDatabase(context.TenantId));
            // Panel and server are loaded with the partition because the command is picked by the
            // panel type and receives the panel itself.
            var alarmPartition = await dbContext.AlarmPartitions.Include(e => e.AlarmPanel).ThenInclude(e => e.AlarmServer)
                  .FilterSoftDeleted()
                  .Where(e => e.Id == alarmPartitionId)
                  .FirstOrDefaultAsync();
            if (alarmPartition == null)
            {
                return ActionResult.Error("Invalid Partition");
            }
            var command = _alarmFactory.GetIxroViamand(alarmPartition.AlarmPanel.Type);
            // The requested state is passed through unchanged, so the command receives whatever
            // AlarmArmState the binding gives.
            await command.ArmPartitionAsync(alarmPartition.AlarmPanel, alarmPartition, state);
            return ActionResult.Success();
        });

}
