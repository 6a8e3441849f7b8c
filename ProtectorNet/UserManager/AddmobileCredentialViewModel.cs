/*
 * Holds the values for adding a phone-based credential. These are an optional name that is limited
 * to 60 characters and has no listed punctuation, an optional PIN, and a visitor access link flag.
 */
using CommonValidators;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.UserManager
{
    public class AddMobileCredentialViewModel
    {
        [Description("Mobile Credential Name")]
        [StringLength(60, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Lang.Validation))]
        [MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~' })]
        public string Name { get; set; }

        /// <summary>
        /// A null PIN passes the range check. A PIN that is given must be from 1 to 999999999.
        /// </summary>
        [Description("Credential Pin Number")]
        [Range(minimum: 1, maximum: 999999999, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Lang.Validation))]
        public int? PinNumber { get; set; }

        [Description("Visitor Access Link Permission")]
        public bool HasVisitorAccessLink { get; set; }
    }
}
