/*
 * Rejects a value whose string form contains any of the characters given to the constructor; null
 * passes, and the error message lists the disallowed characters.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq;
using ProtectorNet.Lang;

namespace CommonValidators
{
    public class MayNotContainValidatorAttribute : ValidationAttribute
    {
        public char[] DisallowedCharacters { get; set; }

        public MayNotContainValidatorAttribute(params char[] disallowedCharacters)
        {
            DisallowedCharacters = disallowedCharacters;
            this.ErrorMessage = WardenResource.MayNotContainValidatorAttribute_MayNotContainValidatorAttribute__0__must_not_contain_any_of_the_Characters__1_;
        }

        public override string FormatErrorMessage(string name)
        {
            // {0} is the member name and {1} is the characters joined with ", ", so '<' and '>'
            // appear as "<, >".
            return string.Format(this.ErrorMessage, name, string.Join(", ", DisallowedCharacters));
        }
        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            if (value == null)
                return ValidationResult.Success;

            string input = value.ToString();

            // The loop stops at the first disallowed character it finds; the error carries the
            // member name rather than a display name.
            foreach (var @char in DisallowedCharacters)
            {
                if (input.Contains(@char) == true)
                {
                    return new ValidationResult(this.FormatErrorMessage(validationContext.MemberName), new string[] { validationContext.MemberName });
                }

            }

            return ValidationResult.Success;
        }
    }
}
