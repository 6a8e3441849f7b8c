/*
 * Wraps an admin session as a realtime session, copying tenant, administrator id, user name,
 * sysadmin flag and language at construction. It tracks that user's live connections in a
 * concurrent map keyed by connection id. Partitions are loaded lazily from the admin session and
 * then cached.
 */
using ProtectorNet.Auth.Abstract;
using System.Collections.Concurrent;

namespace ProtectorNet.RealTime.Abstract
{
    public class SignalRAdminSession : IRealtimeSession
    {
        private readonly ConcurrentDictionary<string, IRealtimeConnection> _connections;

        public Guid TenantId { get; private set; }
        public int Id { get; private set; }
        public string Username { get; private set; }
        public bool SystemAdmin { get; private set; }
        public string Language { get; private set; }
        public IEnumerable<int> Partitions { get; private set; }

        public IAdminSession AdminSession { get; private set; }
        public IEnumerable<IRealtimeConnection> Connections => _connections.Values;

        public SignalRAdminSession(IAdminSession session)
        {
            if (session == null) throw new ArgumentNullException(nameof(session), "session must not be null");
            TenantId = session.TenantId;
            AdminSession = session;
            Id = session.AdministratorId;
            Username = session.UserName;
            SystemAdmin = session.IsSysAdmin;
            Language = session.Language;

            _connections = new ConcurrentDictionary<string, IRealtimeConnection>();
        }

        public async Task<IEnumerable<int>> GetPartitions()
        {
            // The first call asks the admin session and caches the result; later calls reuse it,
            // so partition changes made after that point are not picked up.
            if (Partitions == null)
                Partitions = await AdminSession.GetPartitions();

            return Partitions;
        }

        /// <summary>
        /// Keyed by ConnectionId, so adding a second connection with the same id returns false and
        /// keeps the first.
        /// </summary>
        public bool TryAddConnection(IRealtimeConnection connection) => _connections.TryAdd(connection.ConnectionId, connection);

        public bool TryRemoveConnection(string connectionId) => _connections.TryRemove(connectionId, out _);

        public bool TryGetConnection(string connectionId, out IRealtimeConnection connection) => _connections.TryGetValue(connectionId, out connection);
    }
}
