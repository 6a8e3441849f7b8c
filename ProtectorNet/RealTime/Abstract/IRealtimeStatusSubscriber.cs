/*
 * Contract for subscribing a connection to status updates by panel MAC address, status id, device,
 * partition or whole tenant. Each subscribe call returns the new subscription's id, which Renew
 * and UnsubscribeAsync take later.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ProtectorNet.StatusManager.Abstract;

namespace ProtectorNet.RealTime.Abstract
{
    public interface IRealtimeStatusSubscriber
    {
        /// <summary>
        /// Only panel subscriptions take sendLatest, which defaults to true.
        /// </summary>
        Task<Guid> SubscribeToPanelsAsync(IRealtimeConnection connection, IEnumerable<string> macAddresses, bool sendLatest = true);

        Task<Guid> SubscribeToStatusIdsAsync(IRealtimeConnection connection, IEnumerable<string> statusIds);

        Task<Guid> SubscribeToDevicesAsync(IRealtimeConnection connection, StatusEntityCategory category, IEnumerable<int> ids);

        Task<Guid> SubscribeToPartitionsAsync(IRealtimeConnection connection, StatusEntityCategory category, IEnumerable<int> partitionIds);

        Task<Guid> SubscribeToTenantAsync(IRealtimeConnection connection, IEnumerable<StatusEntityCategory> categories);

        void Renew(IRealtimeConnection connection, Guid subscriptionId);

        Task UnsubscribeAsync(IRealtimeConnection connection, Guid subscriptionId);
    }
}
