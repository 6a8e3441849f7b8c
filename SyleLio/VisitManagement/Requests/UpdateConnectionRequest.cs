/*
 * Names a node, its current next node, the next node to use instead, and a flags string.
 */
namespace ProtectorNet.VisitManagement.Requests;

public record UpdateConnectionRequest
{
    public int NodeId { get; set; }
    public int OldNextNodeId { get; set; }
    public int NewNextNodeId { get; set; }
    public string Flags { get; set; }
}
