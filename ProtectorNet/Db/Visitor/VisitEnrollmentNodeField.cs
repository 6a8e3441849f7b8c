/*
 * Stores one input field of an enrollment node; Options holds comma-separated choices that
 * VisitEnrollmentNode.ToDTO splits, so it must not be null.
 */
using ProtectorNet.CommonActors;

namespace ProtectorNet.Db.Visitor;

public class VisitEnrollmentNodeField
{
    public int Id { get; set; }
    public string? Title { get; set; }
    public VisitEnrollmentFlowFieldType Type { get; set; }
    public bool Required { get; set; }
    public int? NodeId { get; set; }
    public VisitEnrollmentNode? Node { get; set; }
    public string Options { get; set; }
}
