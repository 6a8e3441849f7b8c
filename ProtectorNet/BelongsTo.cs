using System.Collections.Generic;
using System.Threading.Tasks;

namespace ProtectorNet
{
    /// <summary>
    /// Parent interface, indicating the object has a direct PartitionId
    /// </summary>
    public interface IBelongToAPartition
    {
        /// <summary>
        /// Set directly on the object, so it is available without touching the database.
        /// </summary>
        int PartitionId { get; set; }
        /// <summary>
        /// Navigation to the partition identified by PartitionId.
        /// </summary>
        Db.Partition Partition { get; set; }
    }

    /// <summary>
    /// Parent interface, indicating the object has an indirect PartitionId
    /// </summary>
    public interface IBelongToAPartitionIndirectly
    {
        /// <summary>
        /// Asynchronous because resolving the id needs a database lookup through the context.
        /// </summary>
        Task<int> GetPartitionId(Db.MainDatabaseContext dbContext);
    }

    /// <summary>
    /// Parent interface, indicating the object has many PartitionIds.
    /// It only has one, but that PartitionId might be either direct or indirect.
    /// </summary>
    public interface IBelongToManyPartitions
    {
        /// <summary>
        /// Synchronous, unlike GetPartitionId. It may yield a single id.
        /// </summary>
        IEnumerable<int> GetPartitionIds(Db.MainDatabaseContext dbContext);
    }

    /// <summary>
    /// Parent interface, indicating the object has a direct CustomerId
    /// </summary>
    public interface IBelongToACustomer
    {
        /// <summary>
        /// Read-only here, unlike PartitionId.
        /// </summary>
        int CustomerId { get; }
        /// <summary>
        /// Navigation to the customer identified by CustomerId.
        /// </summary>
        Db.Customer Customer { get; }
    }

    /// <summary>
    /// Child interface, indicating that the object belongs to an object "P", which
    /// has a direct PartitionId.
    /// </summary>
    public interface IBelongToPanel<T> where T : IBelongToAPartition
    {
        /// <summary>
        /// The id of the parent, which carries the partition directly.
        /// </summary>
        int ParentPanelId { get; }
        /// <summary>
        /// The partition is reached through this parent's PartitionId.
        /// </summary>
        T ParentPanel { get; }
    }

    /// <summary>
    /// Child interface, indicating that the object has an indirect PartitionId
    /// </summary>
    public interface IIndirectlyBelongToAPanel<T, P>
        where T : IBelongToPanel<P>
        where P : IBelongToAPartition
    {
        /// <summary>
        /// The child's partition comes from Parent.ParentPanel.PartitionId, which is two steps
        /// away.
        /// </summary>
        T Parent { get; set; }
    }
}
