/*
 * Adds no members, so updates use only GenericUpdateRequest's fields.
 */
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.RuleGroupsService
{
    public class UpdateRuleGroup : GenericUpdateRequest
    {
    }
}
