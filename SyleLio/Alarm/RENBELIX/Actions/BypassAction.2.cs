/*
 * Bypasses or un-bypasses an alarm zone depending on a boolean flag. Construction creates the flag
 * variable and then parses the parameters. Execution validates, reads partition id, zone id and
 * flag from the context, loads the zone with its panel and the partition from the tenant database,
 * and calls the bypass command for the zone's panel type. Each lookup ignores soft-deleted rows
 * and returns an error result when nothing matches.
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
	[ActionDescription("Bypass_Name", "Bypass_Description")]
	public class BypassAction : ZoneActionBase
	{
		public BypassAction(ITenantDatabaseLocator dbLocator, IAlarmFactory alarmFactory, IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object> parameters) : base(dbLocator, alarmFactory, serviceProvider, customerId, partitionId, parameters)
		{
			// Created ahead of ParseParameters so parsing can fill an existing variable.
			Flag = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<bool>>(serviceProvider);

			ParseParameters(parameters);
		}

		[Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
		[SupportsBinding]
		[ParameterPriority(1)]
		[UIHints("any")]
		[ActionDescription("Bypass_Flag_Name", "Bypass_Flag_Description")]
		public PrimitiveActionVariable<bool> Flag { get; set; }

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
				var bypassState = await Flag.GetValue(context);

				// Tenant comes from the context; the using declaration disposes the context only
				// after BypassZoneAsync has been awaited.
				using var dbContext = await _dbLocator.LocateDatabase(context.TenantId);

				// The zone lookup runs before the partition lookup, so a bad zone id reports
				// "Invalid Zone" even if the partition id is also wrong.
				var alarmZone = await dbContext.AlarmZones
					.FilterSoftDeleted()
					.Include(e => e.AlarmPanel)
					.Where(e => e.Id == alarmZoneId)
					.FirstOrDefaultAsync();
				if (alarmZone == null)
					return ActionResult.Error("Invalid Zone");

				var alarmPartition = await dbContext.AlarmPartitions
					.FilterSoftDeleted()
					.Where(e => e.Id == alarmPartitionId)
					.FirstOrDefaultAsync();
				if (alarmPartition == null)
					return ActionResult.Error("Invalid Partition");

				// Command type comes from the zone's panel, which is why the zone query includes
				// it.
				var command = _alarmFactory.GetIxroViamand(alarmZone.AlarmPanel.Type);

				await command.BypassZoneAsync(alarmZone.AlarmPanel, alarmPartition, alarmZone, bypassState);

				return ActionResult.Success();
			};
		}
	}
}
