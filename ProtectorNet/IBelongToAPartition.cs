/*
 * Settable link from an entity to its Partition and the partition's id.
 */
using ProtectorNet.Db;

namespace ProtectorNet
{
    public interface IBelongToAPartition
    {
        int PartitionId { get; set; }
        Partition Partition { get; set; }
    }
}
