/*
 * Base record giving every visit request its target visit and partition.
 */
namespace ProtectorNet.VisitManagement.Requests
{
    public record RequestBase
    {
        public int VisitId { get; set; }
        public int PartitionId { get; set; }
    }
}
