/*
 * Shared base for the zone actions. It holds the tenant database locator and alarm factory and
 * creates two bound integer variables, the partition id and the zone id, which the derived actions
 * read when they run. It does not derive from PartitionActionBase, so it declares its own
 * partition variable with the same description keys. Derived constructors call ParseParameters
 * after this constructor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.Alarm.Abstract;
using ProtectorNet.Lang;
using ProtectorNet.MultiTenant.Database;

using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace ProtectorNet.Alarm.RENBELIX.Actions
{
    public abstract class ZoneActionBase : ActionBase, IAction
    {
        protected readonly IAlarmFactory _alarmFactory;
        protected readonly ITenantDatabaseLocator _dbLocator;

        public ZoneActionBase(ITenantDatabaseLocator dbLocator, IAlarmFactory alarmFactory, IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object> parameters) : base(serviceProvider, customerId, partitionId, parameters)
        {
            _dbLocator = dbLocator;
            _alarmFactory = alarmFactory;

            AlarmPartitionId = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<int>>(serviceProvider);
            // Both variables are created from the service provider before any derived constructor
            // runs, so they already exist when the derived class calls ParseParameters.
            AlarmZoneId = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<int>>(serviceProvider);
        }

        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [SupportsBinding]
        [ParameterPriority(1, true)]
        [UIHints(new[] { "foreignkey" })]
        [ActionDescription("RENBELIXPartition_AlarmPartitionId_Name", "RENBELIXPartition_AlarmPartitionId_Description", false)]
        public PrimitiveActionVariable<int> AlarmPartitionId { get; set; }

        /// <summary>
        /// Its ParameterPriority of 2 follows the partition id's 1.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [SupportsBinding]
        [ParameterPriority(2, true)]
        [UIHints(new[] { "foreignkey" })]
        [ActionDescription("RENBELIXPartition_AlarmZoneId_Name", "RENBELIXPartition_AlarmZoneId_Description", false)]
        public PrimitiveActionVariable<int> AlarmZoneId { get; set; }
    }
}
