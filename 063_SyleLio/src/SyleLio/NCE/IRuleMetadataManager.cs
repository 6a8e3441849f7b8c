/*
 * Per-tenant store of metadata rules; removal works by rule id or for the whole tenant.
 */
using SyleLio.CommonActors;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SyleLio.NCE
{
    public interface IRuleMetadataManager
    {
        Task<IEnumerable<INotificationMetadataRule>> GetRules(Guid tenantId);
        void AddRule(Guid tenantId, INotificationMetadataRule rule);
        void RemoveRule(Guid tenantId, string ruleId);
        void RemoveRulesByTenant(Guid tenantId);
    }
}
