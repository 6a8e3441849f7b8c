/*
 * Holds the connections of one tenant and uses the server address to look them up and remove them.
 * Its Try methods report success as a bool, and TryGetConnection hands back the match through its
 * out parameter.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ProtectorNet.Assa.Session.Abstract
{
    /// <summary>
    /// Manages connections with multiple DSRs which belongs to one Tenant.
    /// </summary>
    public interface IDSRSession
    {
        /// <summary>
        /// Current Tenant for which, all the DSRs are connected with.
        /// </summary>
        Guid TenantId { get; }

        /// <summary>
        /// An int id kept alongside TenantId, since the store may hold several sessions for one
        /// tenant.
        /// </summary>
        int Id { get; }

        /// <summary>
        /// Connections have been established with Tenant.
        /// </summary>
        IEnumerable<IDSRConnection> Connections { get; }

        Task<IEnumerable<int>> GetPartitions();

        bool TryAddConnection(IDSRConnection connection);

        bool TryRemoveConnectionByServerAddress(string dsrAddress);

        bool TryGetConnection(string dsrAddress, out IDSRConnection connection);
    }
}
