using System.ComponentModel.DataAnnotations;
using ProtectorNet.Lang;

namespace CommonValidators
{
	/// <summary>
	/// Accepts an IPv4 or IPv6 address as text; null passes, so combine with Required to forbid
	/// empty input.
	/// </summary>
	public class IPAddressAttribute : ValidationAttribute
	{
		public IPAddressAttribute()
			: base(WardenResource.ValidationErrorInvalidIPAddress)
		{
		}

		protected override ValidationResult IsValid(object value, ValidationContext validationContext)
		{
			if (value == null || System.Net.IPAddress.TryParse(value.ToString(), out _))
				return ValidationResult.Success;

			return new ValidationResult(this.ErrorMessage);
		}
	}
}
