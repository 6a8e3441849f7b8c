/*
 * Per-tenant store of metadata rules; removal works by rule id or for the whole tenant.
 */
using ProtectorNet.CommonActors;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ProtectorNet.NCE
{
    public interface IRuleMetadataManager
    {
        Task<IEnumerable<INotificationMetadataRule>> GetRules(Guid tenantId);
        void AddRule(Guid tenantId, INotificationMetadataRule rule);
        void RemoveRule(Guid tenantId, string ruleId);
        void RemoveRulesByTenant(Guid tenantId);
    }
}
