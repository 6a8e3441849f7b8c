/*
 * Holds alert rules per tenant in memory. Each tenant has its own lock object, taken by every read
 * and write, so lists for different tenants never block each other. Reads return array copies that
 * later changes cannot alter. An unknown tenant reads as an empty set.
 */
using System.Collections.Concurrent;
using ProtectorNet.CommonActors;

namespace ProtectorNet.NCE.Alerts;

public class AlertRuleManager : IAlertRuleManager
{
    private readonly ConcurrentDictionary<Guid, List<IAlertRule>> _rules = new ConcurrentDictionary<Guid, List<IAlertRule>>();
    private readonly ConcurrentDictionary<Guid, object> _ruleLocks = new ConcurrentDictionary<Guid, object>();

    public AlertRuleManager() { }

    public Task<IEnumerable<IAlertRule>> GetRules(Guid tenantId)
    {
        var locker = _ruleLocks.GetOrAdd(tenantId, new object());
        lock (locker)
        {
            if (_rules.TryGetValue(tenantId, out List<IAlertRule>? rules))
                return Task.FromResult(rules.ToArray().AsEnumerable());
        }
        return Task.FromResult(new List<IAlertRule>().AsEnumerable());
    }

    public Task<IEnumerable<string>> GetStateTypes(Guid tenantId)
    {
        var locker = _ruleLocks.GetOrAdd(tenantId, new object());
        lock (locker)
        {
            if (_rules.TryGetValue(tenantId, out List<IAlertRule>? rules))
            {
                // Distinct notification types across all of the tenant's rules, compared
                // case-sensitively.
                return Task.FromResult(rules.SelectMany(e => e.NotificationTypes).Distinct().ToArray().AsEnumerable());
            }
        }
        return Task.FromResult(new List<string>().AsEnumerable());
    }

    public void AddRule(Guid tenantId, IAlertRule rule)
    {
        var locker = _ruleLocks.GetOrAdd(tenantId, new object());
        lock (locker)
        {
            List<IAlertRule> rules = _rules.GetOrAdd(tenantId, new List<IAlertRule>());
            // Rule ids are compared case-sensitively; a duplicate throws and leaves the list
            // unchanged.
            if (rules.Where(a => a.RuleId == rule.RuleId).Any())
                throw new Exception("A rule already exists with id " + rule.RuleId);

            rules.Add(rule);
        }
    }

    public void RemoveRule(Guid tenantId, string ruleId)
    {
        var locker = _ruleLocks.GetOrAdd(tenantId, new object());
        lock (locker)
        {
            if (_rules.TryGetValue(tenantId, out List<IAlertRule>? rules))
            {
                // Removes every rule with the id; an unknown tenant or id changes nothing.
                rules.RemoveAll(a => a.RuleId == ruleId);
            }
        }
    }
}
