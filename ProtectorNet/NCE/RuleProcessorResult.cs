/*
 * Collects the outcome of rule processing as sink id to owner to RuleResult, with owners
 * lower-cased and a null owner filed as _system. AddResult keeps the lowest priority number for
 * each sink and owner, and HasResultForOwner lets the processor skip owners already settled.
 */
namespace ProtectorNet.NCE;
public class RuleProcessorResult
{
    public RuleProcessorResult(Guid tenantId)
    {
        TenantId = tenantId;
        Results = new Dictionary<string, Dictionary<string, RuleResult>>();
    }

    public Guid TenantId { get; }

    public Dictionary<string, Dictionary<string, RuleResult>> Results { get; }

    /// <summary>
    /// Once any added rule requires acknowledgement this stays true, even if that rule's result was
    /// not kept.
    /// </summary>
    public bool RequiresAck { get; private set; }

    public void AddResult(string sinkId, string? target, bool deny, int rulePriority, bool requiresAck, int? retentionPeriod)
    {
        if (!RequiresAck)
            RequiresAck = requiresAck;

        sinkId = sinkId.ToLower();
        target = target == null ? "_system" : target.ToLower();
        if (!Results.Keys.Contains(sinkId))
            Results.Add(sinkId, new Dictionary<string, RuleResult>());

        if (!Results[sinkId].ContainsKey(target))
        {
            Results[sinkId].Add(target, new RuleResult(deny, rulePriority, retentionPeriod));
        }
        else
        {
            // Only override options if this rule has a higher priority (lower number)
            RuleResult existing = Results[sinkId][target];
            // Equal priority keeps the first result: an existing 5 followed by 3 is replaced, but
            // 5 followed by 5 is not.
            if (rulePriority < existing.RulePriority)
            {
                existing.RulePriority = rulePriority;
                existing.IsDenyRule = deny;
                existing.RetentionPeriod = retentionPeriod;
            }
        }
    }

    public bool HasResultForOwner(string ownerId, string sinkId)
    {
        return Results
                .Where(a =>
                    a.Key.ToLower() == sinkId.ToLower() &&
                    a.Value.Keys.Contains(ownerId == null ? "_system" : ownerId.ToLower()))
                .Any();
    }
}
