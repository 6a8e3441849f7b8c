/*
 * Fails a property whose value equals, by Equals on this value, the value of another named
 * property of the same object; null passes without the other property being read.
 */
using System;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.Lang;

namespace CommonValidators
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class NotEqualToAttribute : ValidationAttribute
    {
        public string OtherProperty { get; }

        /// <summary>
        /// A null or empty name throws when the attribute is constructed, before any validation
        /// runs.
        /// </summary>
        public NotEqualToAttribute(string otherProperty) : base(WardenResource.ValidationErrorCannotBeTheSameAs)
        {
            if (String.IsNullOrEmpty(otherProperty))
                throw new ArgumentNullException("otherProperty");
            this.OtherProperty = otherProperty;
        }

        public override string FormatErrorMessage(string name)
        {
            // {0} is the display name passed in and {1} is the other property's raw name.
            return string.Format(ErrorMessageString, name, OtherProperty);
        }

        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            if (value != null)
            {
                var otherProperty = validationContext.ObjectInstance.GetType().GetProperty(OtherProperty);
                var otherValue = otherProperty.GetValue(validationContext.ObjectInstance, null);

                // Equals is called on this value, so a boxed 5 and a boxed 5L are not equal and
                // pass.
                if (value.Equals(otherValue))
                    return new ValidationResult(FormatErrorMessage(validationContext.DisplayName));
            }

            return ValidationResult.Success;
        }

    }
}
