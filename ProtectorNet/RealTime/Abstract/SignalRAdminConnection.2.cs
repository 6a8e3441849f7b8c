/*
 * Holds one client connection's state: its owning session and id, a context and partition scope
 * list set by Init, and a concurrent map of status subscriptions keyed by subscription id.
 * Removing a subscription reports which group ids no remaining subscription on this connection
 * still needs.
 */
using ProtectorNet.StatusManager.Abstract;
using System.Collections.Concurrent;
using System.Linq;


namespace ProtectorNet.RealTime.Abstract
{

    public class SignalRAdminConnection : IRealtimeConnection
    {
        /// <summary>
        /// Concurrent so subscriptions can be added, fetched and removed from different threads;
        /// TryAdd refuses a second subscription with the same Id.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, IStatusSubscription> _subscriptions;
        public IRealtimeSession Session { get; private set; }

        public string ConnectionId { get; private set; }

        public string? Context { get; set; }

        private readonly List<int> _partitionScopes;
        public IEnumerable<int> PartitionScopes => _partitionScopes;

        public IEnumerable<IStatusSubscription> Subscriptions => _subscriptions.Values;

        public SignalRAdminConnection(IRealtimeSession session, string connectionId)
        {
            if (session == null) throw new ArgumentNullException(nameof(session), "session must be provided");
            if (string.IsNullOrEmpty(connectionId)) throw new ArgumentNullException(nameof(connectionId), "connectionId must be provided");
            Session = session;
            ConnectionId = connectionId;

            _partitionScopes = new();
            _subscriptions = new ConcurrentDictionary<Guid, IStatusSubscription>();
        }

        public void Init(string context, int? partitionId)
        {
            Context = context;
            if (partitionId.HasValue)
            {
                // A given partition replaces any earlier scope, so this leaves exactly one entry;
                // a null partitionId leaves the scopes as they were.
                _partitionScopes.Clear();
                _partitionScopes.Add(partitionId!.Value);
            }
        }
        public bool TryAddSubscription(IStatusSubscription subscription) => _subscriptions.TryAdd(subscription.Id, subscription);

        public bool TryGetSubscription(Guid subscriptionId, out IStatusSubscription subscription) => _subscriptions.TryGetValue(subscriptionId, out subscription);

        public IEnumerable<string> RemoveSubscription(Guid subscriptionId)
        {

            if (!_subscriptions.TryRemove(subscriptionId, out var subscription)) return new List<string>();

            // Except is lazy, so the result is checked against the remaining subscriptions only
            // when enumerated; for example, removing {a,b} while others hold {b,c} yields {a}.
            return subscription.GroupIds.Except(Subscriptions.SelectMany(e => e.GroupIds));
        }
    }
}
