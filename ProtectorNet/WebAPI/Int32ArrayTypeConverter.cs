/*
 * Converts a string into an int array so that model binding can fill int[] parameters. The text
 * goes through ArrayParser.Parse<int> with int.TryParse, and the result is copied out with
 * ToArray.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace ProtectorNet.WebAPI
{
    [TypeConverter(typeof(int[]))]
    public class Int32ArrayTypeConverter : TypeConverter
    {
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
            // A value that is not a string, or an empty string, converts to null rather than to an
            // empty array.
            if (!(value is string raw) || string.IsNullOrEmpty(raw))
                return null;

            return ArrayParser.Parse<int>(raw, int.TryParse).ToArray();
        }
    }
}
