/*
 * Disarms one alarm partition as an automation action. The execution function validates
 * parameters, resolves the bound AlarmPartitionId, loads that partition with its panel from the
 * tenant database, and passes both to the command object the alarm factory returns for the panel's
 * type. If the partition is not found, it returns an error result before any command is sent.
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

namespace ProtectorNet.Alarm.RENBELIX.Actions
{
    [ActionCategory("Category_RENBELIX", false)]
    [ActionDescription("Disarm_Name", "Disarm_Description", false)]
    public class DisarmAction : PartitionActionBase
    {
        public DisarmAction(ITenantDatabaseLocator dbLocator, IAlarmFactory alarmFactory, IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object> parameters)
            : base(dbLocator, alarmFactory, serviceProvider, customerId, partitionId, parameters)
        {
            // ParseParameters runs after the base constructor has created AlarmPartitionId, so
            // that variable already exists when the parameters are parsed.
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

                using var dbContext = await _dbLocator.LocateDatabase(context.TenantId);
                var alarmPartition = await dbContext.AlarmPartitions.Include(e => e.AlarmPanel).FilterSoftDeleted().Where(e => e.Id == alarmPartitionId).FirstOrDefaultAsync();
                if (alarmPartition == null) return ActionResult.Error("Invalid Partition");

                // The Include above is what populates AlarmPanel here, and the panel's Type
                // selects which command object the factory hands back.
                var command = _alarmFactory.GetIxroViamand(alarmPartition.AlarmPanel.Type);
                await command.DisarmPartitionAsync(alarmPartition.AlarmPanel, alarmPartition);

                return ActionResult.Success();
            };
        }
    }
}
