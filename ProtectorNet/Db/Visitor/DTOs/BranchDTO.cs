/*
 * Transfers a branch from NodeId to NextNodeId, with flags parsed into integer-keyed text.
 */
using ProtectorNet.CommonActors;

namespace ProtectorNet.Db.Visitor.DTOs;

public class BranchDTO
{
    public int NodeId { get; set; }
    public int NextNodeId { get; set; }

    public Dictionary<int, string>? Flags { get; set; }

    public BranchDTO() { }
}
