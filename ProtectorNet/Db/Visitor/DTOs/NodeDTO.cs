/*
 * Filled by VisitEnrollmentNode.ToDTO; Fields and Branches are null when the entity's collections
 * were not loaded, and otherwise evaluate lazily.
 */
using ProtectorNet.CommonActors;

namespace ProtectorNet.Db.Visitor.DTOs;

public class NodeDTO
{
    public int Id { get; set; }
    public string? Title { get; set; }
    public string? Message { get; set; }
    public VisitType Type { get; set; }
    public IEnumerable<FieldDTO> Fields { get; set; }
    public IEnumerable<BranchDTO> Branches { get; set; }
    public NodeDTO() { }
}
