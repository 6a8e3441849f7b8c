using ProtectorNet.CommonActors;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace ProtectorNet.PanelChangeTracker
{
    /// <summary>
    /// Flags enum, so values combine bitwise, for example Add | Modify is 5; None is 0 and means no
    /// effect.
    /// </summary>
    [Flags]
    public enum PanelChangeAffectsMethod
    {
        None = 0, // No changes
        Add = 1, // New entity added
        Delete = 2, // strong delete action that removes current items from list
        Modify = 4, // any change occured to an entity
    }

    public interface IAffectPanelChanges
    {
        PanelChangeAffectsMethod AffectsChanges { get; }
    }

    public interface IPanelChangeTracker
    {
        /// <summary>
        /// Marks are kept per tenant, so the same partition id under different tenants is tracked
        /// separately.
        /// </summary>
        Task MarkAsChanged(Guid tenantId, ITrackablePartition partition);

        Task<bool> ChangesPending(Guid tenantId, int partitionId);

        /// <summary>
        /// Clearing needs the customer id as well as the partition id, unlike the pending-changes
        /// query.
        /// </summary>
        Task ClearChanges(Guid tenantId, int customerId, int partitionId);
    }
}
