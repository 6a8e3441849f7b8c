/*
 * Carries the title, message, visit type and field ids for a new node; the field id list is null
 * unless set.
 */
using System.Collections.Generic;
using ProtectorNet.CommonActors;

namespace ProtectorNet.VisitManagement.Requests;

public record CreateNodeRequest
{
    public string Title { get; set; }
    public string Message { get; set; }
    public VisitType Type { get; set; }
    public List<int> FieldIds { get; set; }
}
