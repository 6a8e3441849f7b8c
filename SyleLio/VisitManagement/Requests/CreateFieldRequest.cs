/*
 * Carries the title, field type, required flag and options string for one new form field.
 */
using ProtectorNet.CommonActors;

namespace ProtectorNet.VisitManagement.Requests;

public record CreateFieldRequest
{
    public string Title { get; set; }
    public VisitEnrollmentFlowFieldType Type { get; set; }
    public bool Required { get; set; }
    public string Options { get; set; }
}
