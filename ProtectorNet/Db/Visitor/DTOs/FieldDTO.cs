/*
 * Transfers one node field; Options is the list split from the entity's comma-separated text.
 */
using ProtectorNet.CommonActors;

namespace ProtectorNet.Db.Visitor.DTOs;

public class FieldDTO
{
    public int Id { get; set; }
    public string? Title { get; set; }
    public VisitEnrollmentFlowFieldType Type { get; set; }
    public bool Required { get; set; }
    public int? NodeId { get; set; }
    public List<string>? Options { get; set; }
    public FieldDTO() { }
}
