/*
 * Holds the input for adding a mobile credential: an optional name checked for length and
 * forbidden characters, an optional PIN and a visitor access link flag. There is no Validate
 * method, so the attributes take effect only where a caller runs them.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.Lang;
using CommonValidators;

namespace ProtectorNet.WebAPI.Controllers.UsersService
{
    public class AddMobileCredentialViewModel
    {
        [Description("Mobile Credential Name")]
        [StringLength(60, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~')]
        public string Name { get; set; }

        /// <summary>
        /// Null passes. A set PIN must be 1 to 999999999.
        /// </summary>
        [Range(1, 999999999, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
        [Description("Credential Pin Number")]
        public int? PinNumber { get; set; }

        [Description("Visitor Access Link Permission")]
        public bool HasVisitorAccessLink { get; set; }
    }
}
