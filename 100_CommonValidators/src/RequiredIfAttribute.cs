using System;
using System.ComponentModel.DataAnnotations;

namespace CommonValidators
{
    /// <summary>
    /// if coupled with a value
    /// </summary>
    public class RequiredIfAttribute : RequiredAttribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RequiredIfAttribute"/> class.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="desiredvalue">The desiredvalue.</param>
        public RequiredIfAttribute(string propertyName, object desiredvalue)
        {
            PropertyName = propertyName;
            DesiredValue = desiredvalue;
        }
        public RequiredIfAttribute(string propertyName)
        {
            PropertyName = propertyName;
            DesiredValue = null;
        }

        private string PropertyName { get; }

        private object DesiredValue { get; }

        protected override ValidationResult IsValid(object value, ValidationContext context)
        {
            object instance = context.ObjectInstance;
            Type type = instance.GetType();

            // The property is looked up on the runtime type of the instance.
            Object propvalue = type.GetProperty(PropertyName).GetValue(instance, null);
            // With no desired value, a non-null property makes this field optional, and a null one
            // also passes, so this form never fails.
            if (DesiredValue == null && propvalue != null)
                return ValidationResult.Success;
            // The values are compared by their ToString text, so true matches true, and 1 matches
            // "1".
            if (DesiredValue != null && propvalue != null && propvalue.ToString() == DesiredValue.ToString())
            {
                ValidationResult result = base.IsValid(value, context);
                return result;
            }
            return  ValidationResult.Success;
        }
    }
}
