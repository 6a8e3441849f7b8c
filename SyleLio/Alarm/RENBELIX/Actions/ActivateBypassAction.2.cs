/*
 * Sets a zone's bypass-enable attribute on or off through the zone's alarm panel. The constructor
 * creates the boolean variable and then parses the parameters. At run time the function reads
 * partition id, zone id and flag from the context, loads the zone (with its panel) and the
 * partition from the tenant database, and passes all three with the flag to the command chosen by
 * the panel type. A missing zone or partition returns an error before any command is sent.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.Alarm.Abstract;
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
	[ActionDescription("ActivateBypass_Name", "ActivateBypass_Description")]
	public class ActivateBypassAction : ZoneActionBase
	{
		public ActivateBypassAction(ITenantDatabaseLocator dbLocator, IAlarmFactory alarmFactory, IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object> parameters) : base(dbLocator, alarmFactory, serviceProvider, customerId, partitionId, parameters)
		{
			// Created before ParseParameters so the property already exists when the parameters
			// are parsed into it.
			ZoneAttributesBypassEnable = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<bool>>(serviceProvider);

			ParseParameters(parameters);
		}

		[Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
		[SupportsBinding]
		[ParameterPriority(1)]
		[UIHints("any")]
		[ActionDescription("ActivateBypass_ZoneAttributesBypassEnable_Name", "ActivateBypass_ZoneAttributesBypassEnable_Description")]
		public PrimitiveActionVariable<bool> ZoneAttributesBypassEnable { get; set; }

		public override bool SupportsTimeout => false;
		public override ActionExpense Expense => ActionExpense.LOW;
		public override bool SupportsFail => false;

		protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
		{
			return async (context) =>
			{
				await ValidateParameters(context);
				var alarmPartitionId = await AlarmPartitionId.GetValue(context);
				var alarmZoneId = await AlarmZoneId.GetValue(context);
                var bypassState = await ZoneAttributesBypassEnable.GetValue(context);

				// The database comes from the context's tenant, not the constructor's customerId;
				// the using declaration keeps it open until after the command is awaited.
				using var dbContext = await _dbLocator.LocateDatabase(context.TenantId);

				// The zone is checked first, so when both ids are bad the result reads "Invalid
				// Zone"; Include loads the panel needed to pick the command.
				var alarmZone= await dbContext.AlarmZones	
					.FilterSoftDeleted()
					.Include(e => e.AlarmPanel)
					.Where(e=>e.Id== alarmZoneId)
					.FirstOrDefaultAsync();
				if (alarmZone == null)
					return ActionResult.Error("Invalid Zone");

				var alarmPartition = await dbContext.AlarmPartitions
					.FilterSoftDeleted()
					.Where(e => e.Id == alarmPartitionId)
					.FirstOrDefaultAsync();
				if (alarmPartition == null)
					return ActionResult.Error("Invalid Partition");

				// The command is chosen from the zone's panel type; the partition is loaded
				// without its panel.
				var command = _alarmFactory.GetIxroViamand(alarmZone.AlarmPanel.Type);

				await command.SetZoneBypassEnableAsync(alarmZone.AlarmPanel,alarmPartition,alarmZone, bypassState);


				return ActionResult.Success();
			};
		}
	}
}
