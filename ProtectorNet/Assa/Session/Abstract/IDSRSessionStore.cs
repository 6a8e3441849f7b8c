/*
 * Keeps every tenant's sessions and their server connections. Sessions are found by tenant, by
 * tenant and partition, or by tenant and username. The partition lookup is async, while the other
 * two return their result directly. Connections are added asynchronously from tenant, address,
 * port, partition and site, and removed by server address.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ProtectorNet.Auth.Abstract;

namespace ProtectorNet.Assa.Session.Abstract
{
    /// <summary>
    /// Handles all the sessions between all Tenants and their respective DSR.
    /// </summary>
    public interface IDSRSessionStore
    {
        /// <summary>
        /// To get sessions of all DSRs by TenantId.
        /// </summary>
        /// <returns>IEnumerable of IDSRSession. Where it may contain multiple sessions for one single tenant.</returns>
        IEnumerable<IDSRSession> GetSessionsByTenant(Guid tenantId);

        /// <summary>
        /// To get sessions of DSR's by TenantId and scope of partition.
        /// </summary>
        /// <param name="tenantId">Current tenant on which the connection is established.</param>
        /// <param name="partitionId">Partition id for which we want to the get the session.</param>
        Task<IEnumerable<IDSRSession>> GetSessionsByPartition(Guid tenantId, int partitionId);

        /// <summary>
        /// Follows the Try pattern: the bool reports the outcome of the lookup, and the session
        /// comes back through the out parameter.
        /// </summary>
        bool TryGetSession(Guid tenantId, string username, out IDSRSession session);

        /// <summary>
        /// Task to establish session between HES and DSR.
        /// </summary>
        /// <param name="tenantId">Id of the current Tenant.</param>
        /// <param name="serverAddress">DSR server address.</param>
        /// <param name="port">Port number.</param>
        /// <param name="partitionId">Partition id of the DSR.</param>
        /// <param name="siteId">Site id of the DSR.</param>
        /// <param name="IsHttp">If you need to establish the connection via https, provide <c>true</c> in here.</param>
        Task<bool> TryAddConnection(Guid tenantId, string serverAddress, int port, int partitionId, int siteId, bool IsHttp = false);

        /// <summary>
        /// Removal takes an IAdminSession rather than a tenant id, unlike TryAddConnection.
        /// </summary>
        bool TryRemoveConnection(IAdminSession session, string serverAddress);
    }
}
