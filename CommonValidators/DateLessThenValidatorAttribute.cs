/*
 * Validates that a DateTime property is strictly earlier than another DateTime property on the
 * same object, which it resolves by name through reflection. IsValid finds the other property and
 * records its DisplayAttribute name on the attribute instance. It rejects missing, null or
 * non-DateTime values with their own messages, and only on a failed comparison calls
 * FormatErrorMessage, which then reads that recorded name.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Linq;
using CommonValidators;
using ProtectorNet.Lang;

namespace CommonValidators
{
    public class DateLessThenValidatorAttribute : ValidationAttribute
    {
        public string OtherProperty { get; }

        /// <summary>
        /// IsValid sets this from the other property's DisplayAttribute, so the error text shows
        /// that friendly name; otherwise the property name is used.
        /// </summary>
        public string OtherPropertyDisplayName { get; set; }

        public DateLessThenValidatorAttribute(string otherProperty)
        {
            OtherProperty = otherProperty;
        }

        public override string FormatErrorMessage(string name)
        {
            // The default is assigned only when no message and no resource name were given, and it
            // stays on the instance after the first failure.
            if (ErrorMessage == null && ErrorMessageResourceName == null)
            {
                // The default text states that this field must be earlier than the other field.
                ErrorMessage = "{0} must be less than {1}.";
            }

            string otherPropertyDisplayName = OtherPropertyDisplayName ?? OtherProperty;
            // ErrorMessage when set, else the configured resource through ErrorMessageString, with
            // {0} as this field and {1} as the other field.
            return string.Format(CultureInfo.CurrentCulture, ErrorMessage ?? ErrorMessageString, name, otherPropertyDisplayName);
        }

        protected override ValidationResult IsValid(object valueRaw, ValidationContext validationContext)
        {
            string[] memberNames = new string[] { validationContext.MemberName };

            // The property is searched on the validated object's runtime type; no match gives the
            // ValueDoesNotExist result.
            var otherPropertyInfo = validationContext.ObjectType.GetProperty(OtherProperty);

            if (otherPropertyInfo == null)
            {
                return new ValidationResult(
                    string.Format(CultureInfo.CurrentCulture, Validation.ValueDoesNotExist, OtherProperty),
                    memberNames);
            }

            // Only a non-blank Name counts; GetName may return localized text when the
            // DisplayAttribute names a resource type.
            if (otherPropertyInfo.GetCustomAttributes(typeof(DisplayAttribute), false).FirstOrDefault() is DisplayAttribute otherPropertyDisplayAttribute && !string.IsNullOrWhiteSpace(otherPropertyDisplayAttribute.Name))
            {
                OtherPropertyDisplayName = otherPropertyDisplayAttribute.GetName();
            }

            var otherPropertyValue = otherPropertyInfo.GetValue(validationContext.ObjectInstance, null);

            // The other value is checked for null before this field, so when both are null the
            // message names the other property.
            if (otherPropertyValue == null)
                return new ValidationResult(string.Format(CultureInfo.CurrentCulture, Validation.ValueIsNull, OtherProperty),
                    memberNames);

            if (valueRaw == null)
                return new ValidationResult(
                    string.Format(CultureInfo.CurrentCulture, Validation.ValueIsNull, validationContext.MemberName),
                    memberNames);


            if (!(otherPropertyValue is DateTime otherDate))
            {
                return new ValidationResult(
                    string.Format(CultureInfo.CurrentCulture, Validation.ValueNotDateTime, OtherProperty),
                    memberNames);
            }

            if (!(valueRaw is DateTime value))
            {
                return new ValidationResult(
                    string.Format(CultureInfo.CurrentCulture, Validation.ValueNotDateTime, validationContext.MemberName),
                    memberNames);
            }

            // Equal dates fail: 09:00 against 09:00 is not less, so the error from
            // FormatErrorMessage is returned with this member's name.
            if (value < otherDate)
            {
                return ValidationResult.Success;
            }

            return new ValidationResult(FormatErrorMessage(validationContext.DisplayName), memberNames);
        }
    }
}
