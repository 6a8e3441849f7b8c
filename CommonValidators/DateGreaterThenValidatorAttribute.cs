/*
 * Validates that a DateTime property is strictly later than another DateTime property on the same
 * object, which it finds by name through reflection. IsValid resolves the other property, takes
 * its display name from a DisplayAttribute when one is present, and checks nulls and types before
 * comparing. Only a failed comparison goes through FormatErrorMessage, which reads the display
 * name that IsValid stored on the attribute instance.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Linq;
using CommonValidators;
using ProtectorNet.Lang;

namespace CommonValidators
{
    public class DateGreaterThenValidatorAttribute : ValidationAttribute
    {
        public string OtherProperty { get; }

        /// <summary>
        /// IsValid writes this when the other property has a named DisplayAttribute; if it stays
        /// null, FormatErrorMessage uses the raw property name instead.
        /// </summary>
        public string OtherPropertyDisplayName { get; set; }

        public DateGreaterThenValidatorAttribute(string otherProperty)
        {
            OtherProperty = otherProperty;
        }

        public override string FormatErrorMessage(string name)
        {
            // The resource default is filled in only when neither a literal message nor a resource
            // name was configured, and the assignment stays on the instance for later calls.
            if (ErrorMessage == null && ErrorMessageResourceName == null)
            {
                ErrorMessage = WardenResource.DateGreaterThenValidatorAttribute_FormatErrorMessage__0__must_be_greater_then__1;
            }

            string otherPropertyDisplayName = OtherPropertyDisplayName ?? OtherProperty;
            return string.Format(CultureInfo.CurrentCulture, ErrorMessage ?? ErrorMessageString, name, otherPropertyDisplayName);
        }

        protected override ValidationResult IsValid(object valueRaw, ValidationContext validationContext)
        {
            string[] memberNames = new string[] { validationContext.MemberName };

            // Looks up a public instance property by name on the runtime type being validated; a
            // name with no match gives the ValueDoesNotExist result below.
            var otherPropertyInfo = validationContext.ObjectType.GetProperty(OtherProperty);

            if (otherPropertyInfo == null)
            {
                return new ValidationResult(
                    string.Format(CultureInfo.CurrentCulture, Validation.ValueDoesNotExist, OtherProperty),
                    memberNames);
            }

            if (otherPropertyInfo.GetCustomAttributes(typeof(DisplayAttribute), false).FirstOrDefault() is DisplayAttribute otherPropertyDisplayAttribute && !string.IsNullOrWhiteSpace(otherPropertyDisplayAttribute.Name))
            {
                OtherPropertyDisplayName = otherPropertyDisplayAttribute.GetName();
            }

            var otherPropertyValue = otherPropertyInfo.GetValue(validationContext.ObjectInstance, null);

            // Each null and type check returns its own message naming the member at fault, so the
            // comparison is reached only with two DateTime values.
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

            // The test is strictly greater, so equal timestamps fail: 10:00 against 10:00 returns
            // the formatted error.
            if (value > otherDate)
            {
                return ValidationResult.Success;
            }

            return new ValidationResult(FormatErrorMessage(validationContext.DisplayName), memberNames);
        }
    }
}
