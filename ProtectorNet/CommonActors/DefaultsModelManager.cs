using System;
using System.ComponentModel;
using System.Reflection;

namespace ProtectorNet.CommonActors
{
    /// <summary>
    /// Applies the defaults a model declares: every settable instance property of T that carries a
    /// DefaultValue attribute is set to that value, converted to the property's type (an enum from
    /// its number, a number to the width of the property).
    /// </summary>
    public static class DefaultsModelManager
    {
        public static void SetToDefaults<T>(T model)
        {
            foreach (var property in typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                var defaultValue = property.GetCustomAttribute<DefaultValueAttribute>();
                if (defaultValue == null || property.SetMethod == null || property.GetIndexParameters().Length > 0)
                    continue;

                property.SetValue(model, Convert(defaultValue.Value, property.PropertyType));
            }
        }

        private static object Convert(object value, Type propertyType)
        {
            if (value == null || propertyType.IsInstanceOfType(value))
                return value;

            var type = Nullable.GetUnderlyingType(propertyType) ?? propertyType;
            if (type.IsEnum)
                return Enum.ToObject(type, value);
            return System.Convert.ChangeType(value, type);
        }
    }
}
