/*
 * Identifies the link to remove by the node id and its next node id.
 */
namespace ProtectorNet.VisitManagement.Requests;

public record BreakConnectionRequest
{
    public int NodeId { get; set; }
    public int NextNodeId { get; set; }
}
