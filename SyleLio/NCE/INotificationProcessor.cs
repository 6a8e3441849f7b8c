/*
 * Entry point for processing notifications of a tenant, either one at a time or as a batch, both
 * asynchronously.
 */
using ProtectorNet.CommonActors;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ProtectorNet.NCE
{
    public interface INotificationProcessor
    {
        Task Process<T>(Guid tenantId, T notification) where T : class, IProcessableNotification;
        Task Process<T>(Guid tenantId, IEnumerable<T> notifications) where T : class, IProcessableNotification;
    }
}
