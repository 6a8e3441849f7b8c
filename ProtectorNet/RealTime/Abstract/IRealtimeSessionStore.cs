/*
 * Contract for finding live sessions by tenant, partition or username, and for adding or removing
 * a connection given the authenticated admin session. Lookup by partition is asynchronous.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ProtectorNet.RealTime.Abstract
{
    public interface IRealtimeSessionStore
    {
        IEnumerable<IRealtimeSession> GetSessionsByTenant(Guid tenantId);
        Task<IEnumerable<IRealtimeSession>> GetSessionsByPartition(Guid tenantId, int partitionId);

        bool TryGetSession(Guid tenantId, string username, out IRealtimeSession session);

        bool TryAddConnection(Auth.Abstract.IAdminSession session, string connectionId);
        bool TryRemoveConnection(Auth.Abstract.IAdminSession session, string connectionId);
    }
}
