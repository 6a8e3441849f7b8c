/*
 * Outcome for one sink and owner: the deny flag, the winning rule priority (lower wins) and an
 * optional retention period.
 */
namespace ProtectorNet.NCE;
public class RuleResult
{
    public bool IsDenyRule { get; internal set; }
    public int RulePriority { get; internal set; }
    public int? RetentionPeriod { get; set; }

    public RuleResult(bool isDenyRule, int rulePriority, int? retentionPeriod)
    {
        IsDenyRule = isDenyRule;
        RulePriority = rulePriority;
        RetentionPeriod = retentionPeriod;
    }
}
