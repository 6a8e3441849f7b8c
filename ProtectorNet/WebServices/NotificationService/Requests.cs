/*
 * Request shapes for the alert rule endpoints: a paged rule query, creating a rule with its
 * acknowledgement requirements, updating a rule's requirements, and setting a rule's priority.
 * Checks come from DataAnnotations attributes, so a Required member left null fails model
 * validation, while Description text documents each field. AddAlertRule nests
 * AddAlertRuleRequirement entries, and UpdateAlertRule nests UpdateAlertRuleRequirement entries on
 * top of its GenericUpdateRequest base.
 */
using ProtectorNet.WebAPI.Common.DTOs;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebServices.NotificationService;

public class QueryAlertRules : GenericPagedRequest<ProtectorNet.Db.AlertRule> {}
public class AddAlertRule
{
    [Required]
    public int PartitionId { get; set; }
    
    /// <summary>
    /// Required on a string also rejects empty or whitespace-only text by default, not just null.
    /// </summary>
    [Required]
    [Description("Required Notification Type")]
    public string? NotificationTypesCSV { get; set; }

    [Description("Optional filter by comma seperated State Values")]
    public string? NotificationValuesCSV { get; set; }

    /// <summary>
    /// Days combine by adding their bits: Monday and Friday give 2 + 32 = 34, all seven days give
    /// 127, and 0 stands for every day.
    /// </summary>
    [Description("Optional day of week filter bitfield. 0-All, 1-Sun, 2-Mon, 4-Tues, 8-Weds, 16-Thurs, 32-Fri, 64-Sat")]
    public int DayOfWeek { get; set; }

    [Description("Optional start time filter in local time")]
    public DateTime? StartTime { get; set; }

    [Description("Optional end time filter in local time")]
    public DateTime? EndTime { get; set; }

    [Description("Optional message shown to admin when acknowledging")]
    public string? Message { get; set; }

    [Description("Notify acknowledging adminstrators via email")]
    public bool EmailRecipients { get; set; }
    
    [Description("Priority in which alerts appear")]
    public int AlertPriority { get; set; }

    [Description("Optional time in minutes that administrators have to acknowledge alert")]
    public int ExpiryTime { get; set; }

    [Description("Optional filter by Panel")]
    public int? PanelId { get; set; }

    [Description("Optional filter by Door")]
    public int? DoorId { get; set; }

    [Description("Optional filter by Reader")]
    public int? ReaderId { get; set; }

    [Description("Optional filter by Elevator")]
    public int? ElevatorId { get; set; }

    [Description("Optional filter by Area")]
    public int? AreaId { get; set; }

    [Description("Optional filter by Input")]
    public int? InputId { get; set; }

    [Description("Optional filter by Output")]
    public int? OutputId { get; set; }

    [Description("Optional filter by User")]
    public int? UserId { get; set; }

    [Description("Optional filter by Action Plan")]
    public int? ActionPlanId { get; set; }

    [Description("Administrators must give a message when acknowledging")]
    public bool RequiresMessage { get; set; }

    /// <summary>
    /// RequiredAttribute only checks non-string values for null, so an empty list passes validation
    /// while a missing list fails.
    /// </summary>
    [Description("Acknowledgement Requirements")]
    [Required]
    public List<AddAlertRuleRequirement>? Requirements { get; set; }
}

/// <summary>
/// Both ids are nullable, so a requirement may name an administrator, a rule group or neither; only
/// Permission must be present and non-blank.
/// </summary>
public class AddAlertRuleRequirement
{
    [Description("Identifier of Administrator that must acknowledge")]
    public int? AdministratorId { get; set; }

    [Description("Identifier of Rule Group that must acknowledge")]
    public int? RuleGroupId { get; set; }
    
    [Required]
    [Description("Permission required to acknowledge")]
    public string? Permission { get; set; }
}

public class UpdateAlertRule : GenericUpdateRequest
{

    public List<UpdateAlertRuleRequirement>? Requirements { get; set; }
}
/// <summary>
/// No member carries Required, so any field may be left out of an update.
/// </summary>
public class UpdateAlertRuleRequirement
{
    public int? Id { get; set; }

    [Description("Identifier of Administrator that must acknowledge")]
    public int? AdministratorId { get; set; }

    [Description("Identifier of Rule Group that must acknowledge")]
    public int? RuleGroupId { get; set; }

    [Description("Permission required to acknowledge")]
    public string? Permission { get; set; }
}

public class UpdateAlertRulePriority
{

    /// <summary>
    /// The failure text comes from the Lang.Validation resource under the AttributeRequired key
    /// instead of the default message.
    /// </summary>
    [Required(
        ErrorMessageResourceName = "AttributeRequired",
        ErrorMessageResourceType = typeof(Lang.Validation)
    )]
    public int Priority { get; set; }
}
