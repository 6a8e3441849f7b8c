/*
 * Keeps each tenant's routing rules in memory: a dictionary keyed by tenant id holds, for each
 * tenant, a dictionary keyed by RuleId. Adding creates the tenant's map on first use and rejects a
 * repeated RuleId. Removals do nothing when the tenant or rule is absent.
 */
using System.Collections.Concurrent;

namespace ProtectorNet.NCE;

public class RuleManager : IRuleManager
{
    /* A tenants notification rules are stored on a tree/dictionary structure.
     * This keeps the lookup fast. All Rules are indexed by Tenant Id.
     * TenantId / RuleId / RuleObject
     */
    private readonly ConcurrentDictionary<Guid, ConcurrentDictionary<string,INotificationRule>> _rules =
                    new ConcurrentDictionary<Guid, ConcurrentDictionary<string, INotificationRule>>();
    private readonly ConcurrentDictionary<Guid, object> _ruleLocks = new ConcurrentDictionary<Guid, object>();


    public Task<IEnumerable<INotificationRule>> GetRules(Guid tenantId)
    {
       
        // An unknown tenant yields an empty sequence rather than null, so callers can call Any()
        // on the result directly.
        if (!_rules.TryGetValue(tenantId, out var tenantRules))
            return Task.FromResult(new List<INotificationRule>().AsEnumerable());

        return Task.FromResult(tenantRules.Values.AsEnumerable());

    }

    public void AddRule(Guid tenantId, INotificationRule rule)
    {
        ConcurrentDictionary<string, INotificationRule> tenantRules = _rules.GetOrAdd(tenantId, new ConcurrentDictionary<string, INotificationRule>());
        if (!tenantRules.TryAdd(rule.RuleId, rule))
            throw new DuplicateRuleException(rule);
    }

    public void RemoveRule(Guid tenantId, string ruleId)
    {
        if(!_rules.TryGetValue(tenantId,out var tenantRules))
            return;

        tenantRules.TryRemove(ruleId, out _);
    }

    public void RemoveRulesByOwner(Guid tenantId,string recepientId)
    {
        if (!_rules.TryGetValue(tenantId,out var tenantRules))
            return;

        // Selects rules whose DestinationId equals recepientId exactly, and copies them to a list
        // before removing so the loop does not walk the dictionary it edits.
        var rulesForRecepient = tenantRules.Values.Where(e => e.DestinationId == recepientId).ToList();
        foreach(var rule in rulesForRecepient)
        {
            tenantRules.TryRemove(rule.RuleId,out _);
           

        }


    }

    public void RemoveRulesByTenant(Guid tenantId )
    {
        _rules.TryRemove(tenantId, out _);
    }

}
