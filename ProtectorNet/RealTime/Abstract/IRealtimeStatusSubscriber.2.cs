/*
 * Subscribes a connection to status updates for panels by MAC address, for status ids, or for
 * devices or partitions within a category. Each subscribe call yields a subscription Guid, which
 * Renew and UnsubscribeAsync later take to keep or drop that subscription.
 */
using ProtectorNet.StatusManager.Abstract;

namespace ProtectorNet.RealTime.Abstract
{
    public interface IRealtimeStatusSubscriber
    {
        Task<Guid> SubscribeToPanelsAsync(IRealtimeConnection connection, IEnumerable<string> macAddresses, bool sendLatest = true);
        Task<Guid> SubscribeToStatusIdsAsync(IRealtimeConnection connection, IEnumerable<string> statusIds);
        Task<Guid> SubscribeToDevicesAsync(IRealtimeConnection connection, StatusEntityCategory category, IEnumerable<int> ids);
        Task<Guid> SubscribeToPartitionsAsync(IRealtimeConnection connection, StatusEntityCategory category, IEnumerable<int> partitionIds);

        void Renew(IRealtimeConnection connection, Guid subscriptionId);
        Task UnsubscribeAsync(IRealtimeConnection connection, Guid subscriptionId);
    }
}
