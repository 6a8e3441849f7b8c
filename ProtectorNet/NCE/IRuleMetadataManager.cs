/*
 * Per-tenant metadata rule store, read asynchronously and changed synchronously by adding,
 * removing by rule id, or clearing a tenant.
 */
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
