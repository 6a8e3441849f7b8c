/*
 * Carries one custom field as a name and value pair. Both are required and limited to 60
 * characters, with error text drawn from the Validation resources by name.
 */
using ProtectorNet.Lang;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace ProtectorNet.WebAPI.Controllers.UsersService
{
    public class CustomFieldViewModel
    {
        /// <summary>
        /// By default, Required rejects null, empty and whitespace-only strings.
        /// </summary>
        [StringLength(60, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [Description("Name of the custom field")]
        public string Name { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [StringLength(60, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [Description("Value of the custom field")]
        public string Value { get; set; }
    }
}
