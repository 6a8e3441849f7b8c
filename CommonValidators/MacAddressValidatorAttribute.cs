/*
 * Accepts a value whose string form is exactly 12 or 16 hexadecimal digits in either letter case
 * with no separators; null input fails with the resource message.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;
using ProtectorNet.Lang;

namespace CommonValidators
{
	public class MacAddressValidatorAttribute : ValidationAttribute
	{
		public MacAddressValidatorAttribute()
			: base(WardenResource.ValidationErrorInvalidMacAddress)
		{
		}

		protected override ValidationResult IsValid(object value, ValidationContext validationContext)
		{
			if (value == null)
			{
				return new ValidationResult(this.ErrorMessage);
			}

			var regMacAddressValue6 = new Regex("^[0-9abcdefABCDEF]{2}[0-9abcdefABCDEF]{2}[0-9abcdefABCDEF]{2}[0-9abcdefABCDEF]{2}[0-9abcdefABCDEF]{2}[0-9abcdefABCDEF]{2}$");

			var regMacAddressValue8 = new Regex("^[0-9abcdefABCDEF]{2}[0-9abcdefABCDEF]{2}[0-9abcdefABCDEF]{2}[0-9abcdefABCDEF]{2}[0-9abcdefABCDEF]{2}[0-9abcdefABCDEF]{2}[0-9abcdefABCDEF]{2}[0-9abcdefABCDEF]{2}$");

			// Both patterns are anchored, so "00AABBCCDDEE" passes, while "00:AA:BB:CC:DD:EE" or a
			// run of 14 digits fails.
			if (regMacAddressValue6.Match(value.ToString()).Success == true
				|| regMacAddressValue8.Match(value.ToString()).Success == true)
			{
				return ValidationResult.Success;
			}
			else
			{
				return new ValidationResult(this.ErrorMessage);
			}
		}
	}
}
