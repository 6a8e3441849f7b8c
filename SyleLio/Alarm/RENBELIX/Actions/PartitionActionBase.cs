/*
 * Shared base for partition-scoped alarm steps. It keeps the tenant database locator and the alarm
 * factory for subclasses, and it creates the required, bindable AlarmPartitionId variable.
 * Subclasses call ParseParameters in their own constructors after this one has run, so
 * AlarmPartitionId already exists when parameters are parsed.
 */
namespace ProtectorNet.Alarm.RENBELIX.Actions;

using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.Alarm.Abstract;
using ProtectorNet.Lang;
using ProtectorNet.MultiTenant.Database;

public abstract class PartitionActionBase : ActionBase, IAction
{
    protected readonly ITenantDatabaseLocator _dbLocator;
    protected readonly IAlarmFactory _alarmFactory;

    public PartitionActionBase(ITenantDatabaseLocator dbLocator, IAlarmFactory alarmFactory, IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object> parameters) : base(serviceProvider, customerId, partitionId, parameters)
    {
        _dbLocator = dbLocator;
        _alarmFactory = alarmFactory;
        // Creating it here gives every partition step the same partition id parameter and binding
        // attributes.
        AlarmPartitionId = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<int>>(serviceProvider);
    }

    [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
    [SupportsBinding]
    [ParameterPriority(1)]
    [UIHints("foreignkey")]
    [ActionDescription("RENBELIXPartition_AlarmPartitionId_Name", "RENBELIXPartition_AlarmPartitionId_Description")]
    public PrimitiveActionVariable<int> AlarmPartitionId { get; set;}

}
