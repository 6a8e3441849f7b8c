/*
 * Contract for per-tenant pending-change state: marking takes the whole partition, while querying
 * and clearing identify it by number.
 */
using System;
using System.Threading.Tasks;

namespace ProtectorNet.PanelChangeTracker
{
    public interface IPanelChangeTracker
    {
        Task MarkAsChanged(Guid tenantId, ProtectorNet.CommonActors.ITrackablePartition partition);
        Task<Boolean> ChangesPending(Guid tenantId, Int32 partitionId);
        /// <summary>
        /// Clearing also needs the customer id, which marking reads from the partition itself.
        /// </summary>
        Task ClearChanges(Guid tenantId, Int32 customerId, Int32 partitionId);
    }
}
