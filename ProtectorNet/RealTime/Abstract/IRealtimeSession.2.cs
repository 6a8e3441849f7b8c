/*
 * Describes a user's realtime session within a tenant. It exposes identity details taken from the
 * admin session, the user's partitions fetched asynchronously, and the live connections it owns,
 * which are added, removed and found by connection id.
 */
using ProtectorNet.Auth.Abstract;

namespace ProtectorNet.RealTime.Abstract
{
    public interface IRealtimeSession
    {
        Guid TenantId { get; }
        int Id { get; }

        string Username { get; }
        bool SystemAdmin { get; }
        string Language { get; }

        IAdminSession AdminSession { get; }
        IEnumerable<IRealtimeConnection> Connections { get; }

        Task<IEnumerable<int>> GetPartitions();

        bool TryAddConnection(IRealtimeConnection connection);
        bool TryRemoveConnection(string connectionId);
        bool TryGetConnection(string connectionId, out IRealtimeConnection connection);

    }


}
