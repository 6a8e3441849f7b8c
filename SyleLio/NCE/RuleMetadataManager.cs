/*
 * Stores metadata rules in memory per tenant, keyed by RuleId, with the same concurrent
 * dictionaries, duplicate handling and silent removals as the routing rule store. As a DI
 * singleton it is shared by every processor.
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
    /// Default implmenetation of <see cref="IRuleMetadataManager"/>
    /// </summary>
    public class RuleMetadataManager : IRuleMetadataManager
    {
        private readonly ConcurrentDictionary<Guid, ConcurrentDictionary<string, INotificationMetadataRule>> _rules = new();
        private readonly ConcurrentDictionary<Guid, object> _ruleLocks = new();

        /// <inheritdoc />
        public Task<IEnumerable<INotificationMetadataRule>> GetRules(Guid tenantId)
        {
            // Returns an empty sequence for an unknown tenant, which NCEProcessor passes straight
            // to the metadata processor.
            if (!_rules.TryGetValue(tenantId, out var rules))
                return Task.FromResult(new List<INotificationMetadataRule>().AsEnumerable());

            return Task.FromResult(rules.Values.AsEnumerable());
        }

        /// <inheritdoc />
        public void AddRule(Guid tenantId, INotificationMetadataRule rule)
        {
            var rules = _rules.GetOrAdd(tenantId, new ConcurrentDictionary<string, INotificationMetadataRule>());
            // A duplicate RuleId within the same tenant throws and leaves the first rule in place.
            if (!rules.TryAdd(rule.RuleId, rule))
                throw new DuplicateRuleException(rule);
        }

        /// <inheritdoc />
        public void RemoveRule(Guid tenantId, string ruleId)
        {
            if (!_rules.TryGetValue(tenantId, out var rules))
                return;

            rules.TryRemove(ruleId, out _);
        }

        /// <inheritdoc />
        public void RemoveRulesByTenant(Guid tenantId)
        {
            // Drops all of the tenant's metadata rules at once; GetRules then returns empty until
            // a rule is added again.
            _rules.TryRemove(tenantId, out _);
        }
    }
}
