/*
 * Looks up realtime sessions by tenant, by partition, or by tenant and username. It also attaches
 * or detaches connection ids for an admin session, reporting success as a bool.
 */
using ProtectorNet.Auth.Abstract;

namespace ProtectorNet.RealTime.Abstract
{
    public interface IRealtimeSessionStore
    {
        IEnumerable<IRealtimeSession> GetSessionsByTenant(Guid tenantId);
        Task<IEnumerable<IRealtimeSession>> GetSessionsByPartition(Guid tenantId, int partitionId);

        bool TryGetSession(Guid tenantId, string username, out IRealtimeSession session);
        bool TryAddConnection(IAdminSession session, string connectionId);
        bool TryRemoveConnection(IAdminSession session, string connectionId);
    }
}
