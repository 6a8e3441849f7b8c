/*
 * Collects rule outcomes for one tenant as sink key, then owner key, then a RuleResult, with
 * "_system" standing for a null owner. A pair keeps its first result and is later overwritten only
 * by a strictly lower priority, and RequiresAck latches true once any added result asks for it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace ProtectorNet.NCE
{
    public class RuleProcessorResult
    {
        public RuleProcessorResult(Guid tenantId)
        {
            TenantId = tenantId;
            Results = new Dictionary<string, Dictionary<string, RuleResult>>();
        }

        public Guid TenantId { get; }

        public Dictionary<string, Dictionary<string, RuleResult>> Results { get; }

        public bool RequiresAck { get; private set; }

        public void AddResult(string sinkId, string target, bool deny, int rulePriority, bool requiresAck, int? retentionPeriod)
        {
            // Once true it is never set back to false by later results.
            if (!RequiresAck) RequiresAck = requiresAck;

            var sinkKey = sinkId.ToLower(CultureInfo.CurrentCulture);
            var destKey = target == null ? "_system" : target.ToLower(CultureInfo.CurrentCulture);
            if (!Results.Keys.Contains(sinkKey)) Results.Add(sinkKey, new Dictionary<string, RuleResult>());
            //we only add a result if the key doesnt already exist!!!
            if (!Results[sinkKey].ContainsKey(destKey))
            {
                Results[sinkKey].Add(destKey, new RuleResult(deny, rulePriority, retentionPeriod));
            }
            else
            {
                //replace the current rule holder with the new one if this is greater priority
                RuleResult cr = Results[sinkKey][destKey];
                // Lower numbers win: an entry at priority 5 is replaced by one at 3, but another
                // at 5 leaves the first in place.
                if (rulePriority < cr.RulePriority)
                {
                    cr.RulePriority = rulePriority;
                    cr.IsDenyRule = deny;
                    cr.RetentionPeriod = retentionPeriod;
                }
            }
        }

        public bool HasResultForOwner(string ownerId, string sinkId)
        {
            // Both sides are lowercased before comparing, so lookups ignore case like the keys
            // AddResult stores.
            return Results
                .Where(a => a.Key.ToLower() == sinkId.ToLower() && a.Value.Keys.Contains(ownerId == null ? "_system" : ownerId.ToLower()))
                .Any();
        }
    }

    public class RuleResult
    {
        public RuleResult(bool isDenyRule, int rulePriority, int? retentionPeriod)
        {
            IsDenyRule = isDenyRule;
            RulePriority = rulePriority;
            RetentionPeriod = retentionPeriod;
        }

        public bool IsDenyRule { get; internal set; }

        public int RulePriority { get; internal set; }

        public int? RetentionPeriod { get; set; }
    }
}
