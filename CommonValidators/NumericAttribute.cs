/*
 * Checks that a value's string form consists only of ASCII digits; null passes unless Required is
 * set, and failures return ErrorMessage.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;
using ProtectorNet.Lang;

namespace CommonValidators
{
    public class NumericAttribute : ValidationAttribute
    {
        public const string regex = "[0-9]{0,}";

        /// <summary>
        /// This setting decides only the null case; a non-null value is matched against the pattern
        /// either way.
        /// </summary>
        public bool Required { get; set; }

        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            // The pattern allows zero digits, so an empty string passes, "123" passes, and "12a"
            // or "-5" fails.
            var regMacAddressValue = new Regex("^" + regex + "$");
            if (value == null && Required == false)
            {
                return ValidationResult.Success;
            }
            else if (value == null && Required == true)
            {
                return new ValidationResult(ErrorMessage);
            }
            else if (regMacAddressValue.Match(value.ToString()).Success == true)
            {
                return ValidationResult.Success;
            }
            else
            {
                return new ValidationResult(ErrorMessage);
            }

        }
    }
}
