/*
 * Contract for one administrator connection's state: its parent session, context, partition scope,
 * status subscriptions, video peers and raw card reader id.
 */
using System;
using System.Collections.Generic;

namespace ProtectorNet.RealTime.Abstract
{
    public interface IRealtimeConnection
    {
        IRealtimeSession Session { get; }
        string ConnectionId { get; }
        string Context { get; }
        IEnumerable<int> PartitionScopes { get; }
        IEnumerable<IStatusSubscription> Subscriptions { get; }
        IEnumerable<WebRTCConnection> WebRTCPeers { get; }
        int? RawCardReaderId { get; set; }

        void Init(string context, int? partitionId);

        bool TryAddSubscription(IStatusSubscription subscription);
        bool TryGetSubscription(Guid subscriptionId, out IStatusSubscription subscription);
        /// <summary>
        /// Returns the group ids that no remaining subscription uses; an unknown id yields an empty
        /// result.
        /// </summary>
        IEnumerable<string> RemoveSubscription(Guid subscriptionId);

        bool TryAddWebRTCPeer(int recordingServerId, Guid sessionId);
        bool TryRemoveWebRTCPeer(Guid sessionId);
    }
}
