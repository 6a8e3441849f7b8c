/*
 * Names a node and the next node to link it to, with a flags string.
 */
namespace ProtectorNet.VisitManagement.Requests;

public record ConnectNodesRequest
{
    public int NodeId { get; set; }
    public int NextNodeId { get; set; }
    public string Flags { get; set; }
}
