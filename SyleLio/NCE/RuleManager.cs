/*
 * Keeps routing rules in memory, per tenant and keyed by RuleId, in concurrent dictionaries, so
 * adds, removals and reads from concurrent Process calls need no locking. It is registered as a
 * singleton, so a single store serves every processor.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ProtectorNet.CommonActors;

namespace ProtectorNet.NCE
{
    /// <summary>
    /// Default implmenetation of <see cref="IRuleManager"/>
    /// </summary>
    public class RuleManager : IRuleManager
    {
        private readonly ConcurrentDictionary<Guid, ConcurrentDictionary<string, INotificationRule>> _rules = new();
        private readonly ConcurrentDictionary<Guid, object> _ruleLocks = new();

        /// <inheritdoc />
        public Task<IEnumerable<INotificationRule>> GetRules(Guid tenantId)
        {
            // An unknown tenant yields an empty sequence, never null.
            if (!_rules.TryGetValue(tenantId, out var rules))
                return Task.FromResult(new List<INotificationRule>().AsEnumerable());

            return Task.FromResult(rules.Values.AsEnumerable());
        }

        /// <inheritdoc />
        public void AddRule(Guid tenantId, INotificationRule rule)
        {
            // A rule id may repeat across tenants but not within one; a repeat throws
            // DuplicateRuleException and keeps the existing rule.
            var rules = _rules.GetOrAdd(tenantId, new ConcurrentDictionary<string, INotificationRule>());
            if (!rules.TryAdd(rule.RuleId, rule))
                throw new DuplicateRuleException(rule);
        }

        /// <inheritdoc />
        public void RemoveRule(Guid tenantId, string ruleId)
        {
            // Unknown tenants and rule ids are ignored without error.
            if (!_rules.TryGetValue(tenantId, out var rules))
                return;

            rules.TryRemove(ruleId, out _);
        }

        /// <inheritdoc />
        public void RemoveRulesByOwner(Guid tenantId, string recepientId)
        {
            if (!_rules.TryGetValue(tenantId, out var rules))
                return;

            // Matches recepientId against each rule's DestinationId, not its OwnerId.
            var toRemove = rules.Values.Where(e => e.DestinationId == recepientId).ToList();
            foreach (var rule in toRemove)
            {
                rules.TryRemove(rule.RuleId, out _);
            }
        }

        /// <inheritdoc />
        public void RemoveRulesByTenant(Guid tenantId)
        {
            _rules.TryRemove(tenantId, out _);
        }
    }
}
