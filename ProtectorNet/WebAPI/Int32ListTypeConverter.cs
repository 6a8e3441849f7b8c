/*
 * Converts a string into integers for List<int> binding. It uses ArrayParser.Parse<int> with
 * int.TryParse and returns that result as it is, without copying it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;

namespace ProtectorNet.WebAPI
{
    [TypeConverter(typeof(List<int>))]
    public class Int32ListTypeConverter : TypeConverter
    {
        /// <summary>
        /// Only strings are accepted beyond what the base converter already allows.
        /// </summary>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
            {
                return true;
            }

            return base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // A value that is not a string, or an empty string, yields null, so the bound
            // parameter stays null.
            if (!(value is string raw) || string.IsNullOrEmpty(raw))
                return null;

            return ArrayParser.Parse<int>(raw, int.TryParse);
        }
    }
}
