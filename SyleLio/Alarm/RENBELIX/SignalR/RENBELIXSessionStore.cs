/*
 * Keeps active sessions in memory, keyed by connection id. A lookup by connection id is direct.
 * Lookups by public key, or by tenant and alarm server, scan every session and return the first match.
 */
using Microsoft.Extensions.Logging;
using ProtectorNet.Alarm.Abstract.SignalR;
using System;
using System.Collections.Concurrent;
using System.Linq;

namespace ProtectorNet.Alarm.RENBELIX.SignalR
{
    public class RENBELIXSessionStore : IDSCSessionStore
    {
        private readonly ILogger<RENBELIXSessionStore> _logger;
        /// <summary>
        /// Keyed by Connection.ConnectionId, with one entry per connection.
        /// </summary>
        private readonly ConcurrentDictionary<string, IDSCSession> _session = new ConcurrentDictionary<string, IDSCSession>();

        public RENBELIXSessionStore(ILogger<RENBELIXSessionStore> logger)
        {
            _logger = logger;
        }

        public bool TryGetSessionByConnectionId(string connectionId, out IDSCSession session)
        {
            return _session.TryGetValue(connectionId, out session);
        }

        public bool TryGetSessionByPublicKey(string publicKey, out IDSCSession session)
        {
            // This is a linear scan. When several sessions share a key, the one returned depends
            // on the dictionary's enumeration order.
            session = _session.Values.FirstOrDefault(e => e.PublicKey == publicKey);
            return session != null;
        }

        public bool TryGetSession(Guid tenantId, int renbelixServerId, out IDSCSession session)
        {
            // Matches each session's own TenantId and the alarm server id its Login set (callers pass
            // the server's id). If several sessions match, the first one in enumeration order is returned.
            session = _session.Values.FirstOrDefault(e => e.TenantId == tenantId && e.RENBELIXServerId == renbelixServerId);
            return session != null;
        }

        public bool TryAddSession(IDSCSession session)
        {
            // Returns false and keeps the existing entry when a session is already stored under
            // the same connection id.
            return _session.TryAdd(session.Connection.ConnectionId, session);
        }

        public bool TryRemoveSession(IDSCSession session)
        {
            // Removal goes by connection id alone, so whichever session holds that id is removed.
            // The out argument overwrites only the local parameter.
            return _session.TryRemove(session.Connection.ConnectionId, out session);
        }
    }
}
