/*
 * Keeps every live SignalR connection in memory, grouped into one session per tenant and user
 * name. Connecting adds to that session and creates it on first use, while disconnecting removes
 * the connection and drops the session once it is empty. Lookups by tenant scan key prefixes, and
 * lookups by partition then ask each session for its partitions.
 */
using ProtectorNet.RealTime.Abstract;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;
using ProtectorNet.Auth.Abstract;

namespace ProtectorNet.RealTime
{
    public class SignalRSessionStore : IRealtimeSessionStore
    {
        /// <summary>
        /// Keys have the form tenantId::userName; the concurrent dictionary lets parallel hub calls
        /// read and write it.
        /// </summary>
        private readonly ConcurrentDictionary<string, IRealtimeSession> _sessions;
        private readonly ILogger<SignalRSessionStore> _logger;

        public SignalRSessionStore(ILogger<SignalRSessionStore> logger)
        {
            _sessions = new ConcurrentDictionary<string, IRealtimeSession>();
            _logger = logger;
        }

        /// <summary>
        /// Matches keys that start with the tenant id text, ignoring case, and is evaluated lazily
        /// over the dictionary.
        /// </summary>
        public IEnumerable<IRealtimeSession> GetSessionsByTenant(Guid tenantId) => _sessions.Where(e => e.Key.StartsWith(tenantId.ToString(), StringComparison.OrdinalIgnoreCase)).Select(e => e.Value);
        
        public async Task<IEnumerable<IRealtimeSession>> GetSessionsByPartition(Guid tenantId, int partitionId)
        {
            var sessions = GetSessionsByTenant(tenantId);
            var results = new List<IRealtimeSession>();
            
            foreach (var session in sessions)
            {
                // Partitions are awaited one session at a time, in sequence.
                var partitions = await session.GetPartitions();
                if (partitions.Contains(partitionId))
                    results.Add(session);
            }
            
            return results;
        }

        /// <summary>
        /// Builds the same key as TryAddConnection, and the dictionary's default comparer is
        /// ordinal, so the user name must match with the same case.
        /// </summary>
        public bool TryGetSession(Guid tenantId, string username, out IRealtimeSession session) => _sessions.TryGetValue($"{tenantId}::{username}", out session);

        public bool TryAddConnection(IAdminSession session, string connectionId)
        {
            if (session == null)
                throw new ArgumentNullException(nameof(session), "session must not be null");

            if (string.IsNullOrEmpty(connectionId))
                throw new ArgumentNullException(nameof(connectionId), "connectionId must not be null");

            var key = $"{session.TenantId}::{session.UserName}";

            // If another call adds the same key between TryGetValue and TryAdd, TryAdd fails, and
            // this connection is logged and not stored.
            if (!_sessions.TryGetValue(key, out var sess))
            {
                sess = new SignalRAdminSession(session);                
                if (!_sessions.TryAdd(key, sess))
                {
                    // Strange need to monitor
                    _logger.LogWarning("Failed to add new SignalR session {0} to store", key);
                    return false;
                }
            }

            // Each connection is wrapped together with a reference to its session.
            if (!sess.TryAddConnection(new SignalRAdminConnection(sess, connectionId)))
            {
                // Strange need to monitor
                _logger.LogWarning("Failed to add new Signalr connection {0} to session {1}", connectionId, key);
                return false;
            }

            // The totals count all sessions and their connections across every tenant, recomputed
            // on each call.
            _logger.LogDebug("Added new SignalR connection {0} to {1}. Currently {2} Administrators with {3} connections.", connectionId, key, _sessions.Count, _sessions.Values.SelectMany(e => e.Connections).Count());

            return true;
        }

        public bool TryRemoveConnection(IAdminSession session, string connectionId)
        {
            if (session == null)
                throw new ArgumentNullException(nameof(session), "session must not be null");

            if (string.IsNullOrEmpty(connectionId))
                throw new ArgumentNullException(nameof(connectionId), "connectionId must not be null");

            var key = $"{session.TenantId}::{session.UserName}";
            if (!_sessions.TryGetValue(key, out var sess))
                return false;


            // An unknown connection id returns false and leaves the session as it is.
            if (!sess.TryRemoveConnection(connectionId))
                return false;

            // Removing the last connection deletes the whole session, so the user's next connect
            // starts a new one.
            if (sess.Connections.Count() == 0)
                _sessions.TryRemove(key, out sess);

            _logger.LogDebug("Removed SignalR connection {0} from {1}. Currently {2} Administrators with {3} connections.", connectionId, key, _sessions.Count, _sessions.Values.SelectMany(e => e.Connections).Count());

            return true;
        }
    }
}
