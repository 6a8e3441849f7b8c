/*
 * Request and row types for paging rule groups. The request can narrow results to one partition,
 * and each row carries a member count and whether the caller is a member.
 */
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.RuleGroupsService;

public class QueryRuleGroups : GenericPagedRequest<RuleGroupQueryRecord>
{
    public int? PartitionId { get; set; }
}

public class RuleGroupQueryRecord
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public int PartitionId { get; set; }
    public int Members { get; set; }
    public bool Joined { get; set; }
}
