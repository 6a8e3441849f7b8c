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
            // With no desired value, a property with a value makes this field required, and a null
            // or empty one passes.
            if (DesiredValue == null && !string.IsNullOrEmpty(propvalue?.ToString()))
                return base.IsValid(value, context);
            // The values are compared by their ToString text, so true matches true, and 1 matches
            // "1".
            if (DesiredValue != null && propvalue != null && propvalue.ToString() == DesiredValue.ToString())
            {
                return base.IsValid(value, context);
            }
            return  ValidationResult.Success;
        }
    }
}
