/*
 * Declares request models for adding a card credential, adding a mobile credential and setting a
 * custom field, plus a small user record. Their limits are set with data-annotation attributes
 * whose messages come from the Lang.Validation resources. Only the card model validates itself:
 * its Validate method reflects over its own public properties, runs each ValidationAttribute
 * against the current value and gathers the failures. The UsersController part here adds no
 * members.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Transactions;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using System.Runtime.Serialization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using CC = ProtectorNet.CommonActors;
using CommonValidators;

namespace ProtectorNet.WebServices.UsersService
{
    public partial class UsersController : SydeRo
    {
    }

    public class AddCardViewModel : IValidatableObject
    {
        /// <summary>
        /// StringLength lets a null name pass, so the name is optional and limited to 60 characters
        /// when given.
        /// </summary>
        [Description("Credential Name")]
        [StringLength(60, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Lang.Validation))]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~')]
        public string Name { get; set; }

        public CC.CredentialType? CredentialType { get; set; }

        /// <summary>
        /// SiteCode is stored as an int, but Range limits it to 0 through 65535, so 70000 fails.
        /// </summary>
        [Range(0, ushort.MaxValue, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Lang.Validation))]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
        [Description("Credential Site Code")]
        public int SiteCode { get; set; }

        [Range(0, uint.MaxValue, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Lang.Validation))]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
        [Description("Credential Card Number")]
        public uint CardNumber { get; set; }

        /// <summary>
        /// RangeAttribute treats null as valid, so the PIN may be left out; when present it must be
        /// 1 through 999999999.
        /// </summary>
        [Range(1, 999999999, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Lang.Validation))]
        [Description("Credential Pin Number")]
        public int? PinNumber { get; set; }

        [Description("Is mobile credential flag")]
        public bool IsMobileCred { get; set; }

        public CC.CardType CardType { get; set;}

        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            List<ValidationResult> results = new List<ValidationResult>();

            // GetType() returns the runtime type, so properties declared on a derived class are
            // checked too. Properties without a ValidationAttribute are skipped.
            var allValidationAttributes = GetType().GetProperties().Where(e => e.GetCustomAttributes<ValidationAttribute>().Count() > 0);
            foreach (PropertyInfo pi in allValidationAttributes)
            {
                var attributes = pi.GetCustomAttributes<ValidationAttribute>();
                foreach (var attribute in attributes)
                {
                    // GetValidationResult returns null when the value passes, so only failures
                    // reach the list.
                    var result = attribute.GetValidationResult(pi.GetValue(this), validationContext);
                    if (result != null)
                    {
                        // The property name is put directly in front of the message with no
                        // separator, so a failed SiteCode gives "SiteCode" followed by the
                        // resource text.
                        result.ErrorMessage = pi.Name + result.ErrorMessage;
                        results.Add(result);
                    }
                }
            }
            return results;
        }
    }

    public class AddMobileCredentialViewModel
    {
        [Description("Mobile Credential Name")]
        [StringLength(60, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Lang.Validation))]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~')]
        public string Name { get; set; }

        /// <summary>
        /// As on the card model, a null PIN passes and a given PIN must be 1 through 999999999.
        /// </summary>
        [Range(1, 999999999, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Lang.Validation))]
        [Description("Credential Pin Number")]
        public int? PinNumber { get; set; }

        [Description("Visitor Access Link Permission")]
        public bool HasVisitorAccessLink { get; set; }
    }

    public class CustomFieldViewModel
    {
        /// <summary>
        /// Required rejects null, empty and whitespace-only names by default. StringLength then
        /// caps the name at 60 characters.
        /// </summary>
        [StringLength(60, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Lang.Validation))]
        [DataMember]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
        [Description("Name of the custom field")]
        public string Name { get; set; }
        
        /// <summary>
        /// The value follows the same rules as the name: it must not be empty and is capped at 60
        /// characters.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
        [StringLength(60, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Lang.Validation))]
        [DataMember]
        [Description("Value of the custom field")]
        public string Value { get; set; }
    }

    public class UserWrapper
    {
        public int Id { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public int CustomerId { get; set; }
    }
}
