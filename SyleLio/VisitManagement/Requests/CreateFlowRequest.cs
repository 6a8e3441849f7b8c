/*
 * Holds a new flow's partition id, its title and a head node id that may be null.
 */
namespace ProtectorNet.VisitManagement.Requests;

public record CreateFlowRequest
{
    public int PartitionId { get; set; }
    public string Title { get; set; }
    public int? HeadId { get; set; }
}
