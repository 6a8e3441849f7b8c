/*
 * Per-tenant alert rule store: rules and state types are read asynchronously by tenant id, while
 * rules are added, and removed by rule id, synchronously.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ProtectorNet.NCE.Alerts
{
    public interface IAlertRuleManager
    {
        Task<IEnumerable<IAlertRule>> GetRules(Guid tenantId);

        Task<IEnumerable<string>> GetStateTypes(Guid tenantId);

        void AddRule(Guid tenantId, IAlertRule alertRule);

        void RemoveRule(Guid tenantId, string ruleId);
    }
}
