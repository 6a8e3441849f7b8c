/*
 * Contract for evaluating a tenant's notification rules against one notification and producing a
 * RuleProcessorResult.
 */
using ProtectorNet.CommonActors;
using System;
using System.Collections.Generic;

namespace ProtectorNet.NCE
{
    public interface INotificationRuleProcessor
    {
        RuleProcessorResult Process<T>(Guid tenantId, IEnumerable<INotificationRule> rules, T notification) where T : class, IProcessableNotification;
    }
}
