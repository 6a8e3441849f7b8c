/*
 * A single rule group as returned by lookup, with its members given as administrator ids rather
 * than a count.
 */
namespace ProtectorNet.WebServices.RuleGroupsService;

public class RuleGroupRecord
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public int PartitionId { get; set; }
    public int[] Members { get; set; }
}
