/*
 * Declares interfaces for requests that target one partition or several partitions.
 */
namespace ProtectorNet.WebServices
{
    public interface IRequestASpecificPartition
    {
        int PartitionId { get; set; }
    }

    public interface IRequestManyPartitions
    {
        int[] PartitionIds { get; set; }
    }
}
