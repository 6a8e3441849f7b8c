/*
 * Per-tenant store of notification rules; removal works by rule id, by owner or for the whole
 * tenant.
 */
using ProtectorNet.CommonActors;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ProtectorNet.NCE
{
    public interface IRuleManager
    {
        Task<IEnumerable<INotificationRule>> GetRules(Guid tenantId);
        void AddRule(Guid tenantId, INotificationRule rule);
        void RemoveRule(Guid tenantId, string ruleId);
        void RemoveRulesByOwner(Guid tenantId, string ownerId);
        void RemoveRulesByTenant(Guid tenantId);
    }
}
