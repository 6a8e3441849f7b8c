/*
 * Holds each tenant's alert rules in memory as a list, with one lock object per tenant id kept in
 * a second dictionary. Every method gets or creates that tenant's lock first and touches the
 * tenant's List only inside it, because List itself is not thread-safe. Reads hand back array
 * copies so callers can enumerate after the lock is released, and a tenant with no list yields an
 * empty sequence.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ProtectorNet.CommonActors;

using Microsoft.Extensions.Logging;

namespace ProtectorNet.NCE.Alerts
{
    public class AlertRuleManager : IAlertRuleManager
    {
        private readonly ConcurrentDictionary<Guid, List<IAlertRule>> _rules = new ConcurrentDictionary<Guid, List<IAlertRule>>();
        private readonly ConcurrentDictionary<Guid, object> _ruleLocks = new ConcurrentDictionary<Guid, object>();
        public Task<IEnumerable<IAlertRule>> GetRules(Guid tenantId)
        {
            var lockObject = _ruleLocks.GetOrAdd(tenantId, new object());
            lock (lockObject)
            {
                if (_rules.TryGetValue(tenantId, out var rules))
                {
                    return Task.FromResult(rules.ToArray().AsEnumerable());
                }
            }
            return Task.FromResult(new List<IAlertRule>().AsEnumerable());
        }

        public Task<IEnumerable<string>> GetStateTypes(Guid tenantId)
        {
            var lockObject = _ruleLocks.GetOrAdd(tenantId, new object());
            lock (lockObject)
            {
                if (_rules.TryGetValue(tenantId, out var rules))
                {
                    // Merges the notification types of all the tenant's rules and drops repeats,
                    // e.g. rules with [a, b] and [b, c] give a, b, c.
                    return Task.FromResult(rules.SelectMany(e => e.NotificationTypes).Distinct().ToArray().AsEnumerable());
                }
            }
            return Task.FromResult(new List<string>().AsEnumerable());
        }
        public void AddRule(Guid tenantId, IAlertRule rule)
        {
            var lockObject = _ruleLocks.GetOrAdd(tenantId, new object());
            lock (lockObject)
            {
                var existingRules = _rules.GetOrAdd(tenantId, new List<IAlertRule>());
                // The tenant's list is created on first add, and rule ids are compared with ==, so
                // a duplicate must match exactly, case included.
                if (existingRules.Where(a => a.RuleId == rule.RuleId).Any()) throw new Exception("A rule already exists with id " + rule.RuleId);
                existingRules.Add(rule);
            }
        }

        public void RemoveRule(Guid tenantId, string ruleId)
        {
            var lockObject = _ruleLocks.GetOrAdd(tenantId, new object());
            lock (lockObject)
            {
                if (_rules.TryGetValue(tenantId, out var rules))
                {
                    rules.RemoveAll(a => a.RuleId == ruleId);
                }
            }
        }
    }
}
