/*
 * Stores metadata rules in memory per tenant, keyed by RuleId, in the same way as the routing rule
 * store. Unknown tenants read as an empty sequence, and removing an absent tenant or rule does
 * nothing.
 */
using ProtectorNet.NCE;

using Microsoft.Extensions.Logging;

using ProtectorNet.DateHelpers;
using System.Collections.Concurrent;
namespace ProtectorNet.NCE;
public class RuleMetadataManager : IRuleMetadataManager
{
    private readonly ConcurrentDictionary<Guid, ConcurrentDictionary<string, INotificationMetadataRule>> _rules =
                        new ConcurrentDictionary<Guid, ConcurrentDictionary<string, INotificationMetadataRule>>();
    private readonly ConcurrentDictionary<Guid, object> _ruleLocks = new ConcurrentDictionary<Guid, object>();

   public Task<IEnumerable<INotificationMetadataRule>> GetRules(Guid tenantId)
    {
        if (!_rules.TryGetValue(tenantId, out var tenantRules))
            return Task.FromResult(new List<INotificationMetadataRule>().AsEnumerable());

        return Task.FromResult(tenantRules.Values.AsEnumerable());
    }

    public void AddRule(Guid tenantId,INotificationMetadataRule rule)
    {
        // The tenant map is created on the first add. A RuleId already present for the tenant
        // throws DuplicateRuleException and leaves the stored rule unchanged.
        var tenantRules = _rules.GetOrAdd(tenantId, new ConcurrentDictionary<string, INotificationMetadataRule>());
        if (!tenantRules.TryAdd(rule.RuleId, rule))
            throw new DuplicateRuleException(rule);
    }

    public void RemoveRule(Guid tenantId, string ruleId)
    {
        if (!_rules.TryGetValue(tenantId, out var tenantRules))
            return;
        tenantRules.TryRemove(ruleId, out _);
    }
    public void RemoveRulesByTenant(Guid tenantId)
    {
        // Drops the tenant's whole map; a later AddRule starts a fresh one.
        _rules.TryRemove(tenantId, out _);
    }
}
