/*
 * Defines an alert rule and the requirements attached to it. A rule holds a schedule (start, end,
 * day of week), priorities, a message and an expiry. It also holds optional links to one panel,
 * door, reader, elevator, area, input, output, user or action plan, all scoped to a customer and a
 * partition. Notification types and values live as lists in memory and are stored as
 * comma-separated columns through the CSV properties. Each AlertRuleRequirement belongs to one
 * rule and ranks itself by which of administrator, rule group and permission it names.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using ProtectorNet.CommonActors;
using ProtectorNet.ModelBinder;
using ProtectorNet.NCE.Alerts;
using Enums = ProtectorNet.Lang.Enums;

namespace ProtectorNet.Db;

[DataContract]
public class AlertRule : ISoftDeletable, IActor
{        
    [Key]
    [DataMember]
    public int Id { get; set; }

    [IgnoreDataMember]
    public string Name => Enums.ResourceManager.GetString("StateId_" + NotificationTypesCSV);

    [DataMember]
    [SupportsModelBinding]
    public DateTime? StartTime { get; set; }

    [DataMember]
    [SupportsModelBinding]
    public DateTime? EndTime { get; set; }

    [DataMember]
    [SupportsModelBinding]
    public int DayOfWeek { get; set; }

    [DataMember]
    [SupportsModelBinding]
    public int Priority { get; set; }
    
    /// <summary>
    /// Not stored directly. NotificationTypesCSV reads and writes this list, and its getter needs
    /// the list to be non-null.
    /// </summary>
    [NotMapped]
    public List<string> NotificationTypes { get; set; }

    [DataMember]
    [Column("NotificationTypes")]
    [SupportsModelBinding]
    [Required]
    public string NotificationTypesCSV
    {
        get
        {                
            // Joins the list, so ["A","B"] gives "A,B" and an empty list gives an empty string.
            return string.Join(",", NotificationTypes);
        }
        set
        {
            // Splits without trimming or dropping empty entries, so "A, B" yields "A" and " B",
            // and an empty string yields one empty entry.
            NotificationTypes = value.Split(',').ToList();
        }
    }
    
    [DataMember]
    [SupportsModelBinding]
    public string Message { get; set; }

    [DataMember]
    [SupportsModelBinding]
    public int? ExpiryTime { get; set; }
        
    [DataMember]
    [SupportsModelBinding]
    public bool EmailRecipients { get; set; }

    [NotMapped]
    public List<string> NotificationValues { get; set; }

    [DataMember]
    [Column("NotificationValues")]
    [SupportsModelBinding]
    public string NotificationValuesCSV
    {
        get
        {
            // A null list is stored as an empty string instead of reaching string.Join.
            if (NotificationValues is null)
                return string.Empty;

            return string.Join(",", NotificationValues);
        }
        set
        {
            // Null or empty input leaves the current list untouched, so an empty column keeps
            // whatever list the constructor created. By contrast, "x,y" becomes ["x","y"].
            if (!string.IsNullOrEmpty(value))
                NotificationValues = value.Split(',').ToList();
        }
    }

    [DataMember]
    [SupportsModelBinding]
    public int AlertPriority { get; set; }

    [DataMember]
    [SupportsModelBinding]
    public bool RequiresMessage { get; set; }

    public DateTime? DeletedOn { get; set; }

    /// <summary>
    /// True exactly when DeletedOn has a value. This follows the same soft-delete rule as the other
    /// entities.
    /// </summary>
    public bool Deleted => DeletedOn != null;

    [DataMember]
    public List<AlertRuleRequirement> Requirements { get; set; }

    [IgnoreDataMember]
    public virtual Customer Customer { get; set; }

    [ForeignKey("Customer")]
    [DataMember]
    public int CustomerId { get; set; }

    [IgnoreDataMember]
    public virtual Partition Partition { get; set; }

    [ForeignKey("Partition")]
    [DataMember]
    public int PartitionId { get; set; }

    [DataMember]
    [ForeignKey("Panel")]
    [SupportsModelBinding]
    public int? PanelId { get; set; }

    [IgnoreDataMember]
    public virtual HardwarePanel Panel { get; set; }

    [DataMember]
    [ForeignKey("Door")]
    [SupportsModelBinding]
    public int? DoorId { get; set; }

    [IgnoreDataMember]
    public virtual Door Door { get; set; }

    [DataMember]
    [ForeignKey("Reader")]
    [SupportsModelBinding]
    public int? ReaderId { get; set; }

    [IgnoreDataMember]
    public virtual Reader Reader { get; set; }

    [DataMember]
    [ForeignKey("Elevator")]
    [SupportsModelBinding]
    public int? ElevatorId { get; set; }

    [IgnoreDataMember]
    public virtual Elevator Elevator { get; set; }

    [DataMember]
    [ForeignKey("Area")]
    [SupportsModelBinding]
    public int? AreaId { get; set; }

    [IgnoreDataMember]
    public virtual Area Area { get; set; }

    [DataMember]
    [ForeignKey("Input")]
    [SupportsModelBinding]
    public int? InputId { get; set; }

    [IgnoreDataMember]
    public virtual PanelInputConfiguration Input { get; set; }

    [DataMember]
    [ForeignKey("Output")]
    [SupportsModelBinding]
    public int? OutputId { get; set; }

    [IgnoreDataMember]
    public virtual PanelRelayConfiguration Output { get; set; }

    [DataMember]
    [ForeignKey("User")]
    [SupportsModelBinding]
    public int? UserId { get; set; }

    [IgnoreDataMember]
    public virtual User User { get; set; }

    [DataMember]
    [ForeignKey("ActionPlan")]
    [SupportsModelBinding]
    public int? ActionPlanId { get; set; }

    [IgnoreDataMember]
    public virtual ActionPlan ActionPlan { get; set; }


    public AlertRule()
    {
        DayOfWeek = 0;
        NotificationTypesCSV = "*";
        // Starting NotificationValues as an empty list makes NotificationValuesCSV return "" and
        // lets callers add values without a null check.
        NotificationValues = new List<string>();
        NotificationTypes = new List<string>(); 
    }
}

/// <summary>
/// One requirement row on an alert rule, naming an administrator, a rule group, a permission, or a
/// combination of these. AlertRuleId ties it to its rule.
/// </summary>
[DataContract]
public class AlertRuleRequirement : CommonActors.IAlertRuleRequirement
{
    [DataMember]
    [Key]
    public int Id { get; set; }

    [DataMember]
    public int AlertRuleId { get; set; }

    [ForeignKey("AlertRuleId")]
    public virtual AlertRule AlertRule { get; set; }

    [DataMember]
    public int? AdministratorId { get; set; }

    [ForeignKey("AdministratorId")]
    public virtual Administrator Administrator { get; set; }
    
    [DataMember]
    public int? RuleGroupId { get; set; }

    [ForeignKey("RuleGroupId")]
    public virtual RuleGroup RuleGroup { get; set; }

    [DataMember]
    [StringLength(50)]
    public string Permission { get; set; }

    [DataMember]
    public int Priority
    {
        get
        {
            // The checks run in a fixed order and the first match wins: any administrator gives 1,
            // a rule group with Manage_Rule_Groups gives 2, Manage_Alert_Rules gives 3, any other
            // rule group gives 4, and everything else gives 5. For example, AdministratorId 7 with
            // RuleGroupId 3 still gives 1. Permission is compared with the enum member's name, so
            // the stored text must match it exactly, case included.
            if (AdministratorId.HasValue)
                return 1;
            else if (RuleGroupId.HasValue && Permission == Permissions.Manage_Rule_Groups.ToString())
                return 2;
            else if (Permission == Permissions.Manage_Alert_Rules.ToString())
                return 3;
            else if (RuleGroupId.HasValue)
                return 4;
            else
                return 5;
        }
    }
}
