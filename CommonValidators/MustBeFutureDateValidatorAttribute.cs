/*
 * Passes only a DateTime later than the current UTC time; null, any other type, or a date that is
 * not in the future returns the resource message.
 */
using System;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.Lang;

namespace CommonValidators
{
	public class MustBeFutureDateValidatorAttribute : ValidationAttribute
	{
		public MustBeFutureDateValidatorAttribute()
			: base(WardenResource.ValidationErrorInvalidDate)
		{
		}

		protected override ValidationResult IsValid(object value, ValidationContext validationContext)
		{
			DateTime? dataValue = value as DateTime?;

			if (dataValue != null)
			{
				// The comparison uses ticks alone, so the value's Kind is not taken into account.
				if (dataValue > DateTime.UtcNow)
				{
					return ValidationResult.Success;
				}

				return new ValidationResult(this.ErrorMessage);
			}
			else
			{
				return new ValidationResult(this.ErrorMessage);
			}
		}
	}
}
