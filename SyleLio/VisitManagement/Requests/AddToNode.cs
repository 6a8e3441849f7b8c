/*
 * Pairs one node id with one field id, on top of what RequestBase carries.
 */
using ProtectorNet.CommonActors;

namespace ProtectorNet.VisitManagement.Requests;

public record AddToNode : RequestBase
{
    public int NodeId { get; set; }
    public int FieldId { get; set; }
}
