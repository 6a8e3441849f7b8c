/*
 * Contract for one administrator's live session: identity taken from the admin session, a settable
 * language, and its connections keyed by connection id. Partitions are fetched asynchronously.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ProtectorNet.RealTime.Abstract
{
    public interface IRealtimeSession
    {
        Guid TenantId { get; }
        int Id { get; }
        string Username { get; }
        bool SystemAdmin { get; }
        string Language { get; set; }
        Auth.Abstract.IAdminSession AdminSession { get; }

        IEnumerable<IRealtimeConnection> Connections { get; }

        Task<IEnumerable<int>> GetPartitions();

        bool TryAddConnection(IRealtimeConnection connection);
        bool TryRemoveConnection(string connectionId);
        bool TryGetConnection(string connectionId, out IRealtimeConnection connection);
    }
}
