/*
 * Wraps an authenticated admin session for live updates. It copies the tenant, administrator id,
 * user name, system admin flag and language at construction, and keeps the browser connections
 * opened under the session keyed by connection id. Partition membership is fetched from the admin
 * session only when first requested, then cached.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ProtectorNet.RealTime.Abstract
{
    public class SignalRAdminSession : IRealtimeSession
    {
        public Guid TenantId { get; private set; }
        public int Id { get; private set; }
        public string Username { get; private set; }
        public bool SystemAdmin { get; private set; }

        public string Language { get; set; }

        public IEnumerable<int> Partitions { get; private set; }

        private readonly ConcurrentDictionary<string, IRealtimeConnection> _connections;
        public Auth.Abstract.IAdminSession AdminSession { get; private set; }
        public IEnumerable<IRealtimeConnection> Connections => _connections.Values;

        public SignalRAdminSession(Auth.Abstract.IAdminSession session)
        {
            if (session == null) throw new ArgumentNullException(nameof(session), $"{nameof(session)} must not be null");

            TenantId = session.TenantId;
            AdminSession = session;

            Id = session.AdministratorId;
            Username = session.UserName;
            SystemAdmin = session.IsSysAdmin;
            Language = session.Language;

            _connections = new ConcurrentDictionary<string, IRealtimeConnection>();
        }

        /// <summary>
        /// The ??= keeps the first fetched result, so later calls skip the fetch; a null result
        /// stays null and is fetched again on the next call.
        /// </summary>
        public async Task<IEnumerable<int>> GetPartitions() => Partitions ??= await AdminSession.GetPartitions();
        /// <summary>
        /// Returns false when a connection with the same id is already present, leaving the
        /// existing one in place.
        /// </summary>
        public bool TryAddConnection(IRealtimeConnection connection) => _connections.TryAdd(connection.ConnectionId, connection);
        public bool TryRemoveConnection(string connectionId) => _connections.TryRemove(connectionId, out _);
        public bool TryGetConnection(string connectionId, out IRealtimeConnection connection) => _connections.TryGetValue(connectionId, out connection);
    }
}
