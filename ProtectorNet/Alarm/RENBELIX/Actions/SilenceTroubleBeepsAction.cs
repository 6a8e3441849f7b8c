/*
 * Sends a silence command for one alarm partition. The execution function takes the same steps as
 * the disarm action: it validates parameters, resolves the partition id and loads the partition
 * with its panel for the current tenant. It then calls SilenceAlarmAsync on the command object the
 * alarm factory returns for the panel's type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using ProtectorNet.ACE.Abstract;
using ProtectorNet.Alarm.Abstract;
using ProtectorNet.Db.Alarm;
using ProtectorNet.MultiTenant.Database;

using Microsoft.EntityFrameworkCore;
using ProtectorNet.Db;

namespace ProtectorNet.Alarm.RENBELIX.Actions
{
    [ActionCategory("Category_RENBELIX", false)]
    [ActionDescription("SilenceTroubleBeeps_Name", "SilenceTroubleBeeps_Description", false)]
    public class SilenceTroubleBeepsAction : PartitionActionBase
    {
        public SilenceTroubleBeepsAction(ITenantDatabaseLocator dbLocator, IAlarmFactory alarmFactory, IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object> parameters)
            : base(dbLocator, alarmFactory, serviceProvider, customerId, partitionId, parameters)
        {
            ParseParameters(parameters);
        }

        public override bool SupportsTimeout => false;
        public override ActionExpense Expense => ActionExpense.Low;
        public override bool SupportsFail => false;

        protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
        {
            return async (context) =>
            {
                await ValidateParameters(context, true);

                var alarmPartitionId = await AlarmPartitionId.GetValue(context);

                // The context is disposed only when the lambda returns, which is after the awaited
                // command has finished, so it stays open for the whole command call.
                using var dbContext = await _dbLocator.LocateDatabase(context.TenantId);
                var alarmPartition = await dbContext.AlarmPartitions.Include(e => e.AlarmPanel).FilterSoftDeleted().Where(e => e.Id == alarmPartitionId).FirstOrDefaultAsync();
                // A partition that does not match, or that FilterSoftDeleted removes, returns this
                // error and no command is sent.
                if (alarmPartition == null) return ActionResult.Error("Invalid Partition");

                var command = _alarmFactory.GetIxroViamand(alarmPartition.AlarmPanel.Type);
                await command.SilenceAlarmAsync(alarmPartition.AlarmPanel, alarmPartition);

                return ActionResult.Success();
            };
        }
    }
}
