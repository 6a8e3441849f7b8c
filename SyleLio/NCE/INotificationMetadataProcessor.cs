/*
 * Contract for evaluating a tenant's metadata rules against one notification and producing a
 * MetadataRuleProcessorResult.
 */
using ProtectorNet.CommonActors;
using System;
using System.Collections.Generic;

namespace ProtectorNet.NCE
{
    public interface INotificationMetadataProcessor
    {
        MetadataRuleProcessorResult Process<T>(Guid tenantId, IEnumerable<INotificationMetadataRule> rules, T notification) where T : class, IProcessableNotification;
    }
}
