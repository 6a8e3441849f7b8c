/*
 * Declares one generic operation: run a tenant's metadata rules against a processable notification
 * and return a MetadataRuleProcessorResult.
 */
using System;
using System.Collections.Generic;

using Microsoft.Extensions.Logging;

using ProtectorNet.CommonActors;
using ProtectorNet.NCE.Alerts;

namespace ProtectorNet.NCE
{
    public interface INotificationMetadataProcessor
    {
        MetadataRuleProcessorResult Process<T>(Guid tenantId, IEnumerable<INotificationMetadataRule> rules, T notification) where T : class, IProcessableNotification;
    }
}
