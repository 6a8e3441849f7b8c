/*
 * Disarms one alarm partition as an automation step. The lambda validates the parameters and reads
 * the partition id from the action context. It then loads the non-deleted partition, with its
 * panel and server, from the tenant's database. Finally it calls DisarmPartitionAsync through the
 * command that the alarm factory returns for the panel type.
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
[ActionDescription("Disarm_Name", "Disarm_Description")]
public class DisarmAction : PartitionActionBase
{
    public DisarmAction(ITenantDatabaseLocator dbLocator, IAlarmFactory alarmFactory, IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object> parameters) : base(dbLocator, alarmFactory, serviceProvider, customerId, partitionId, parameters)
    {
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

            // The panel and its server are loaded with the partition, so AlarmPanel is set for
            // both the factory lookup and the command call below.
            var alarmPartition = await dbContext.AlarmPartitions
                .Include(e => e.AlarmPanel)
                .ThenInclude(e => e.AlarmServer)
                .FilterSoftDeleted()
                .Where(e => e.Id == alarmPartitionId)
                .FirstOrDefaultAsync();

            // A missing or soft-deleted partition returns an error result before any command is
            // sent.
            if(alarmPartition == null) return ActionResult.Error("Invalid Partition");

            var command = _alarmFactory.GetIxroViamand(alarmPartition.AlarmPanel.Type);

            await command.DisarmPartitionAsync(alarmPartition.AlarmPanel, alarmPartition);

            return ActionResult.Success();
        };
    }
}
