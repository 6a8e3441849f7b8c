/*
 * Turns the door chime of one alarm partition on or off. The execution function validates
 * parameters and reads two bound values, the partition id and a boolean state. It then loads the
 * partition with its panel for the current tenant and sends the state to the command object the
 * alarm factory returns for that panel's type. A missing partition yields an error result and no
 * command.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;

using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.Alarm.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Lang;
using ProtectorNet.Db.Alarm;
using ProtectorNet.MultiTenant.Database;

using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace ProtectorNet.Alarm.RENBELIX.Actions
{
    [ActionCategory("Category_RENBELIX", false)]
    [ActionDescription("DoorChimeAction_Name", "DoorChimeAction_Description", false)]
    public class DoorChimeAction : PartitionActionBase
    {
        public DoorChimeAction(ITenantDatabaseLocator dbLocator, IAlarmFactory alarmFactory, IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object> parameters)
            : base(dbLocator, alarmFactory, serviceProvider, customerId, partitionId, parameters)
        {
            // Created here, after the base constructor has created AlarmPartitionId and before
            // ParseParameters, so both variables exist when the parameters are parsed.
            DoorChimeEnabledState = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<bool>>(serviceProvider);

            ParseParameters(parameters);
        }

        /// <summary>
        /// Bound boolean for the wanted chime state; its ParameterPriority of 1 is the same value
        /// the inherited AlarmPartitionId uses.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [SupportsBinding]
        [ParameterPriority(1, true)]
        [UIHints(new[] { "foreignkey" })]
        [ActionDescription("DoorChimeAction_DoorChimeEnabledState_Name", "DoorChimeAction_DoorChimeEnabledState_Description", false)]
        public PrimitiveActionVariable<bool> DoorChimeEnabledState { get; set; }

        public override bool SupportsTimeout => false;
        public override ActionExpense Expense => ActionExpense.Low;
        public override bool SupportsFail => false;

        protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
        {
            return async (context) =>
            {
                await ValidateParameters(context, true);

                var alarmPartitionId = await AlarmPartitionId.GetValue(context);
                var state = await DoorChimeEnabledState.GetValue(context);

                using var dbContext = await _dbLocator.LocateDatabase(context.TenantId);
                var alarmPartition = await dbContext.AlarmPartitions.Include(e => e.AlarmPanel).FilterSoftDeleted().Where(e => e.Id == alarmPartitionId).FirstOrDefaultAsync();
                if (alarmPartition == null) return ActionResult.Error("Invalid Partition");

                var command = _alarmFactory.GetIxroViamand(alarmPartition.AlarmPanel.Type);
                // A state of true maps to ToggleState.On and false to ToggleState.Off; the panel
                // and partition entities are passed along with it.
                await command.SetDoorChimeStateAsync(alarmPartition.AlarmPanel, alarmPartition, state ? ToggleState.On : ToggleState.Off);

                return ActionResult.Success();
            };
        }
    }
}
