/*
 * Requirement of an alert rule: optional administrator or rule group, permission, priority.
 */
namespace ProtectorNet.NCE.Alerts
{
    public interface IAlertRuleRequirement
	{
        int AlertRuleId { get;  }
		int? AdministratorId { get; }
		int? RuleGroupId { get;  }
		string Permission { get; }
		int Priority { get; }
	}
}
