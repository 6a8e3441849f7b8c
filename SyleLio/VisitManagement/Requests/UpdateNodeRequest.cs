/*
 * Carries a node id with the title, message, visit type and field ids to set on it.
 */
using System.Collections.Generic;
using ProtectorNet.CommonActors;

namespace ProtectorNet.VisitManagement.Requests;

public record UpdateNodeRequest
{
    public int NodeId { get; set; }
    public string Title { get; set; }
    public string Message { get; set; }
    public VisitType Type { get; set; }
    /// <summary>
    /// Left null unless the caller supplies it, since nothing here initializes the list.
    /// </summary>
    public List<int> FieldsIds { get; set; }
}
