/*
 * Sets an alarm partition to an arm state taken from a bound variable. The constructor creates the
 * variable and then parses the parameters. At run time the function validates, reads the partition
 * id and target state from the context, and loads the non-soft-deleted partition with its panel
 * from the tenant database. It then sends the state to the command chosen by that panel's type. A
 * missing partition returns "Invalid Partition" and sends nothing.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.Alarm.Abstract;
using ProtectorNet.Alarm.Abstract.Enums;
using ProtectorNet.Alarm.Database;
using ProtectorNet.Database;
using ProtectorNet.Db;
using ProtectorNet.Db.Alarm;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.StatusManager.Abstract;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.Alarm.Database.Alarms;

namespace ProtectorNet.Alarm.RENBELIX.Actions
{

	[ActionCategory("Category_RENBELIX")]
	[ActionDescription("Arm_Name", "Arm_Description")]
	public class ArmAction : PartitionActionBase
	{
		public ArmAction(ITenantDatabaseLocator dbLocator, IAlarmFactory alarmFactory, IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object> parameters) : base(dbLocator, alarmFactory, serviceProvider, customerId, partitionId, parameters)
		{
			// Must exist before ParseParameters runs so the parsed value has a property to land
			// in.
			PartitionArmedState = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<AlarmArmState>>(serviceProvider);
			ParseParameters(parameters);
		}

		[Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
		[SupportsBinding]
		[ParameterPriority(1)]
		[UIHints("foreignkey")]
		[ActionDescription("Arm_PartitionArmedState_Name", "Arm_PartitionArmedState_Description")]
		public PrimitiveActionVariable<AlarmArmState> PartitionArmedState { get; set; }

		public override bool SupportsTimeout => false;
		public override ActionExpense Expense => ActionExpense.LOW;
		public override bool SupportsFail => false;

		protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
		{
			return async (context) =>
			{
				await ValidateParameters(context);
				var alarmPartitionId = await AlarmPartitionId.GetValue(context);
				var state = await PartitionArmedState.GetValue(context);
				// Located by the context's tenant id and disposed when the lambda returns, after
				// the arm command completes.
				using var dbContext = await _dbLocator.LocateDatabase(context.TenantId);

				// Include is required because the panel, not the partition, supplies the type that
				// picks the command and is passed to it.
				var alarmPartition = await dbContext.AlarmPartitions
					.FilterSoftDeleted()
					.Include(e => e.AlarmPanel)
					.Where(e => e.Id == alarmPartitionId)
					.FirstOrDefaultAsync();
				if (alarmPartition == null)
					return ActionResult.Error("Invalid Partition");


				var command = _alarmFactory.GetIxroViamand(alarmPartition.AlarmPanel.Type);
				await command.ArmPartitionAsync(alarmPartition.AlarmPanel, alarmPartition, state);


				// Success is returned once the command call finishes without throwing; an
				// exception from it propagates out of the lambda.
				return ActionResult.Success();
			};
		}
	}
}
