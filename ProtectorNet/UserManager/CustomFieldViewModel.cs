/*
 * Holds one custom field as a name and value pair. Both strings are required and may be at most 60
 * characters long.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace ProtectorNet.UserManager
{
    public class CustomFieldViewModel
    {
        [Description("Name of the custom field")]
        [DataMember]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
        [StringLength(60, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Lang.Validation))]
        public string Name { get; set; }

        /// <summary>
        /// By default, Required rejects null, empty and whitespace-only strings, so a blank value
        /// fails.
        /// </summary>
        [Description("Value of the custom field")]
        [DataMember]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
        [StringLength(60, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Lang.Validation))]
        public string Value { get; set; }
    }
}
