/*
 * Input model for adding a rule group, checked through data annotation attributes with messages
 * from the Validation resources.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using CommonValidators;
using ProtectorNet.Lang;

namespace ProtectorNet.WebServices.RuleGroupsService
{
    public class AddRuleGroup
    {
        /// <summary>
        /// Name rejects the listed symbols, including the comma, and is capped at 60 characters.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
        [StringLength(60, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        public string Name { get; set; }

        /// <summary>
        /// Uses the same banned set as Name except the comma, so commas are allowed, and is limited
        /// to 255 characters.
        /// </summary>
        [MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~' })]
        [StringLength(255, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        public string Description { get; set; }

        [Required]
        public int PartitionId { get; set; }

        public List<int> Members { get; set; }
    }
}
