/*
 * Converts an enrollment-flow node entity, with its fields and branches, into a NodeDTO. The
 * comma-delimited field options become a list and the branch flags become a dictionary.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.Db.Visitor.DTOs;

namespace ProtectorNet.Db.Visitor;

public class VisitEnrollmentNode
{
    public int Id { get; set; }
    public string? Title { get; set; }
    public string? Message { get; set; }
    public VisitType Type { get; set; }
    public ICollection<VisitEnrollmentNodeField>? Fields { get; set; }
    public ICollection<VisitEnrollmentFlowBranch>? Branches { get; set; }

    public NodeDTO ToDTO()
    {
        // Parses one key:value flag, so "3:Yes" gives (3, "Yes"); a non-numeric key or a missing
        // colon throws.
        static KeyValuePair<int, string> pair(string e)
        {
            var parts = e.Split(":");
            return new KeyValuePair<int, string>(int.Parse(parts[0]), parts[1]);
        }

        // The Selects are deferred, so parsing errors surface only when the DTO is enumerated.
        // Null collections stay null, and a null or empty Flags gives an empty dictionary.
        var dto = new NodeDTO()
        {
            Id = Id,
            Title = Title,
            Message = Message,
            Type = Type,
            Fields = Fields?.Select(e => new FieldDTO()
            {
                Id = e.Id,
                Title = e.Title,
                Type = e.Type,
                Required = e.Required,
                NodeId = e.NodeId,
                Options = e.Options.Split(',').ToList()
            }),
            Branches = Branches?.Select(e => new BranchDTO()
            {
                NodeId = e.NodeId,
                NextNodeId = e.NextNodeId,
                Flags = string.IsNullOrEmpty(e.Flags)
                ? new Dictionary<int, string>()
                : e.Flags.Split(",").Select(a => pair(a)).ToDictionary(
                    b => b.Key,
                    c => c.Value)
            })
        };

        return dto;
    }
}
