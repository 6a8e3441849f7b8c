/*
 * Contract that AlertRuleProcessor implements, returning the chosen rule or null.
 */
using SyleLio.CommonActors;
using System;
using System.Collections.Generic;

namespace SyleLio.NCE.Alerts
{
    public interface IAlertRuleProcessor
    {
        IAlertRule? Process<T>(Guid tenantId, IEnumerable<IAlertRule> rules, T notification) where T : class, IProcessableNotification;
    }
}
