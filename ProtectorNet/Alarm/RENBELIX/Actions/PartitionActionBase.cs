/*
 * Shared base for the partition actions. It keeps the tenant database locator and alarm factory
 * for the derived execution functions and creates the AlarmPartitionId variable the derived
 * actions read. It does not parse parameters itself; each derived constructor calls
 * ParseParameters after this constructor has run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.Alarm.Abstract;
using ProtectorNet.Lang;
using ProtectorNet.MultiTenant.Database;

using Microsoft.Extensions.DependencyInjection;

namespace ProtectorNet.Alarm.RENBELIX.Actions
{
    public abstract class PartitionActionBase : ActionBase, IAction
    {
        protected readonly ITenantDatabaseLocator _dbLocator;
        protected readonly IAlarmFactory _alarmFactory;

        public PartitionActionBase(ITenantDatabaseLocator dbLocator, IAlarmFactory alarmFactory, IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object> parameters) : base(serviceProvider, customerId, partitionId, parameters)
        {
            _dbLocator = dbLocator;
            _alarmFactory = alarmFactory;

            // Created from the service provider through ActivatorUtilities, so the variable's own
            // constructor dependencies are resolved from the container.
            AlarmPartitionId = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<int>>(serviceProvider);
        }

        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [SupportsBinding]
        [ParameterPriority(1, true)]
        [UIHints(new[] { "foreignkey" })]
        [ActionDescription("RENBELIXPartition_AlarmPartitionId_Name", "RENBELIXPartition_AlarmPartitionId_Description", false)]
        public PrimitiveActionVariable<int> AlarmPartitionId { get; set; }
    }
}
