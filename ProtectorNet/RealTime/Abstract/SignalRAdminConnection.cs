/*
 * Holds the state of one administrator browser connection, which must be tied to a session and
 * given a non-empty connection id at construction. Init sets the context and, when a partition is
 * given, narrows the partition scope to exactly that one partition. Status subscriptions and video
 * peer links are kept in concurrent dictionaries keyed by Guid, so adds and removes from different
 * threads don't corrupt them. Removing a subscription reports which of its groups no remaining
 * subscription still uses.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace ProtectorNet.RealTime.Abstract
{
    public class SignalRAdminConnection : IRealtimeConnection
    {
        private readonly List<int> _partitionScopes;
        public IRealtimeSession Session { get; private set; }
        public string ConnectionId { get; private set; }
        public string Context { get; set; }
        public IEnumerable<int> PartitionScopes => _partitionScopes;

        private readonly ConcurrentDictionary<Guid, IStatusSubscription> _subscriptions;
        public IEnumerable<IStatusSubscription> Subscriptions => _subscriptions.Values;

        private readonly ConcurrentDictionary<Guid, WebRTCConnection> _webrtcPeers = new();
        public IEnumerable<WebRTCConnection> WebRTCPeers => _webrtcPeers.Values;

        public int? RawCardReaderId { get; set; }

        public SignalRAdminConnection(IRealtimeSession session, string connectionId)
        {
            if (session == null)
                throw new ArgumentNullException(nameof(session), "session must be provided");
            if (string.IsNullOrEmpty(connectionId))
                throw new ArgumentNullException(nameof(connectionId), "connectionId must be provided");

            Session = session;
            ConnectionId = connectionId;
            _partitionScopes = new List<int>();
            _subscriptions = new ConcurrentDictionary<Guid, IStatusSubscription>();
        }

        /// <summary>
        /// A null partitionId changes only the context and leaves any earlier partition scope as it
        /// was.
        /// </summary>
        public void Init(string context, int? partitionId)
        {
            Context = context;
            if (partitionId is not null)
            {
                _partitionScopes.Clear();
                _partitionScopes.Add((int)partitionId);
            }
        }

        public bool TryAddSubscription(IStatusSubscription subscription) => _subscriptions.TryAdd(subscription.Id, subscription);
        public bool TryGetSubscription(Guid subscriptionId, out IStatusSubscription subscription) => _subscriptions.TryGetValue(subscriptionId, out subscription);

        public IEnumerable<string> RemoveSubscription(Guid subscriptionId)
        {
            if (!_subscriptions.TryRemove(subscriptionId, out var subscription))
                return new List<string>();

            // Groups still held by another subscription are left out: removing a subscription with
            // groups A and B while another subscription holds B returns only A.
            return subscription.GroupIds.Except(Subscriptions.SelectMany(e => e.GroupIds));
        }

        /// <summary>
        /// A second add with the same sessionId returns false and keeps the first entry.
        /// </summary>
        public bool TryAddWebRTCPeer(int recordingServerId, Guid sessionId)
        {
            return _webrtcPeers.TryAdd(sessionId, new WebRTCConnection { RecordingServerId = recordingServerId, SessionId = sessionId });
        }

        public bool TryRemoveWebRTCPeer(Guid sessionId)
        {
            return _webrtcPeers.TryRemove(sessionId, out var _);
        }
    }
}
