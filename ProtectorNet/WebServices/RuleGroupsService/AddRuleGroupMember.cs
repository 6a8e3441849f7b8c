/*
 * Request body carrying the AdministratorId to add, validated with the localized AttributeRequired
 * message.
 */
using System.ComponentModel.DataAnnotations;
using ProtectorNet.Lang;

namespace ProtectorNet.WebServices.RuleGroupsService
{
    public class AddRuleGroupMember
    {
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public int AdministratorId { get; set; }
    }
}
