/*
 * Picks a single alert rule from a tenant's rule list for one notification.
 */
using System.Collections.Generic;

namespace ProtectorNet.NCE.Alerts
{
    public interface IAlertRuleProcessor
	{
        IAlertRule Process<T>(System.Guid tenantId, IEnumerable<IAlertRule> rules, T notification) where T : class, IProcessableNotification;
	}
}
