/*
 * Converts a string into a list of strings for List<string> binding. It returns the result of
 * ArrayParser.Parse directly, and null or empty input yields null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;

namespace ProtectorNet.WebAPI
{
    [TypeConverter(typeof(List<string>))]
    public class StringListTypeConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
            {
                return true;
            }

            return base.CanConvertFrom(context, sourceType);
        }

        /// <summary>
        /// No parse callback is passed here, so the items come back as the strings that ArrayParser
        /// produced.
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (!(value is string raw) || string.IsNullOrEmpty(raw))
                return null;

            return ArrayParser.Parse(raw);
        }
    }
}
