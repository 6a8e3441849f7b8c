using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace ProtectorNet.CommonActors
{
    /// <summary>
    /// Reads the display metadata of an enum member: its text (the Enums resource "Type_Member" in
    /// the given culture, else its Description, else its name), its MappedToColor colours and
    /// whether it IsSelectable.
    /// </summary>
    public static class DescriptiveEnumHelper
    {
        public static string GetDescriptionForEnum<T>(this object value, CultureInfo culture = null) => GetDescriptionForEnum(value, culture);

        public static string GetDescriptionForEnum(this object value, CultureInfo culture = null)
        {
            var field = GetField(value);
            if (field == null)
                return value?.ToString();

            var text = ProtectorNet.Lang.Enums.ResourceManager.GetString($"{value.GetType().Name}_{field.Name}", culture);
            if (!string.IsNullOrEmpty(text))
                return text;

            return field.GetCustomAttribute<DescriptionAttribute>()?.Description ?? field.Name;
        }

        public static string GetColorValueForEnum<T>(Enum value) => GetField(value)?.GetCustomAttribute<MappedToColorAttribute>()?.Color;

        public static string GetHoverColorValueForEnum<T>(Enum value) => GetField(value)?.GetCustomAttribute<MappedToColorAttribute>()?.HoverColor;

        public static string GetTextColorValueForEnum<T>(Enum value) => GetField(value)?.GetCustomAttribute<MappedToColorAttribute>()?.TextColor;

        /// <summary>
        /// Members without IsSelectable may be picked.
        /// </summary>
        public static bool GetIsSelectableForEnum<T>(Enum value) => GetField(value)?.GetCustomAttribute<IsSelectableAttribute>()?.Selectable ?? true;

        /// <summary>
        /// The first declared member with this value (an alias declared after it carries no
        /// attributes), or null for a value that names no member.
        /// </summary>
        private static FieldInfo GetField(object value)
        {
            if (value is not Enum)
                return null;

            return value.GetType().GetFields(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(f => f.GetValue(null).Equals(value));
        }
    }
}
