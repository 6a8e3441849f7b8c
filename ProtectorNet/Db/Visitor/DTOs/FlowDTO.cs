/*
 * Transfers an enrollment flow, giving its head node both as an id and as a nested NodeDTO.
 */
namespace ProtectorNet.Db.Visitor.DTOs;

public class FlowDTO
{
    public int Id { get; set; }
    public string? Title { get; set; }
    public int? HeadId { get; set; }
    public NodeDTO Head { get; set; }

    public FlowDTO() { }
}
