/*
 * Describes one live client connection within a session. It carries a context and partition scopes
 * set through Init, and a set of status subscriptions looked up by Guid.
 */
namespace ProtectorNet.RealTime.Abstract
{
    public interface IRealtimeConnection
    {
        IRealtimeSession Session { get; }
        string ConnectionId { get; }
        string Context { get; }
        IEnumerable<int> PartitionScopes { get; }
        IEnumerable<IStatusSubscription> Subscriptions { get; }

        void Init(string context, int? partitionId);

        bool TryAddSubscription(IStatusSubscription subscription);
        bool TryGetSubscription(Guid subscriptionId, out IStatusSubscription subscription);
        IEnumerable<string> RemoveSubscription(Guid subscriptionId);

    }
}
