/*
 * Holds the values entered for one new badge, PIN or mobile credential and checks them. Validate
 * uses reflection to find every public property that carries at least one ValidationAttribute. It
 * runs each of those attributes against the property's current value and returns one
 * ValidationResult for every attribute that fails. An empty list means every check passed.
 */
using CommonValidators;
using ProtectorNet.CommonActors;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;

namespace ProtectorNet.UserManager
{
    public class AddCardViewModel : IValidatableObject
    {
        [Description("Credential Name")]
        [StringLength(60, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Lang.Validation))]
        [MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~' })]
        public string Name { get; set; }

        /// <summary>
        /// This property has no validation attributes, so Validate never checks it.
        /// </summary>
        public CredentialType? CredentialType { get; set; }

        [Description("Credential Site Code")]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
        [Range(minimum: 0, maximum: 65535, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Lang.Validation))]
        public int SiteCode { get; set; }

        [Description("Credential Card Number")]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
        [Range(minimum: 0, maximum: 4294967295, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Lang.Validation))]
        public uint CardNumber { get; set; }

        /// <summary>
        /// Range lets null through, so a credential without a PIN passes. A PIN that is given must
        /// be between 1 and 999999999, which is at most nine digits.
        /// </summary>
        [Description("Credential Pin Number")]
        [Range(minimum: 1, maximum: 999999999, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Lang.Validation))]
        public int? PinNumber { get; set; }

        [Description("Is mobile credential flag")]
        public bool IsMobileCred { get; set; }

        public CardType CardType { get; set; }

        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            List<ValidationResult> errors = new();

            // Description is not a ValidationAttribute. IsMobileCred and CardType therefore have
            // no checks and are left out here.
            IEnumerable<PropertyInfo> propertiesWithValidationAttributes = GetType().GetProperties().Where(e => e.GetCustomAttributes<ValidationAttribute>().Count() > 0);

            foreach (PropertyInfo property in propertiesWithValidationAttributes)
            {
                IEnumerable<ValidationAttribute> validationAttributes = property.GetCustomAttributes<ValidationAttribute>();

                foreach (ValidationAttribute validationAttribute in validationAttributes)
                {
                    // A passing check returns null, which is ValidationResult.Success, so only
                    // failures are added below.
                    ValidationContext propertyContext = new(this, validationContext, validationContext.Items) { MemberName = property.Name };
                    ValidationResult result = validationAttribute.GetValidationResult(property.GetValue(this), propertyContext);
                    if (result is not null)
                    {
                        // The property name is put directly in front of the message with no
                        // separator. For a failed range check on SiteCode, the message starts with
                        // "SiteCode" followed by the localized range text.
                        result.ErrorMessage = property.Name + result.ErrorMessage;
                        errors.Add(result);
                    }
                }
            }

            return errors;
        }
    }
}
