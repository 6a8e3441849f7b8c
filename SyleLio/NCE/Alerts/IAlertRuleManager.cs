/*
 * Per-tenant store of alert rules, with asynchronous reads and synchronous add and remove calls
 * keyed by rule id.
 */
using ProtectorNet.CommonActors;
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
