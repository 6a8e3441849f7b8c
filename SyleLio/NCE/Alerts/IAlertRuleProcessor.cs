/*
 * Contract that AlertRuleProcessor implements, returning the chosen rule or null.
 */
using ProtectorNet.CommonActors;
using System;
using System.Collections.Generic;

namespace ProtectorNet.NCE.Alerts
{
    public interface IAlertRuleProcessor
    {
        IAlertRule? Process<T>(Guid tenantId, IEnumerable<IAlertRule> rules, T notification) where T : class, IProcessableNotification;
    }
}
