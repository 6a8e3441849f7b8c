/*
 * Per-tenant notification rule store: rules are read asynchronously, while adding and removal by
 * rule id, by owner or for a whole tenant are synchronous.
 */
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
