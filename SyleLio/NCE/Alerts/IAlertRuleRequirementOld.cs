/*
 * Read-only requirement record tying an alert rule id to an optional administrator or group, a
 * permission and a priority.
 */
namespace ProtectorNet.NCE.Alerts
{
    public interface IAlertRuleRequirementOld
    {            
        int AlertRuleId { get; }
        int? AdministratorId { get; }
        int? RuleGroupId { get; }
        string Permission { get; }
        int Priority { get; }
    }
}
