/*
 * Converts a string into a List<OrderBy> for report query binding. ArrayParser.Parse splits the
 * text into items, OrderBy.Parse turns each item into an OrderBy, and the results are gathered
 * into a new list.
 */
using ProtectorNet.WebServices.ReportsService;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using ProtectorNet.Reports;

namespace ProtectorNet.WebAPI
{
    [TypeConverter(typeof(List<OrderBy>))]
    public class OrderByListTypeConverter : TypeConverter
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
            // Null, non-string or empty input gives null, not an empty list.
            if (!(value is string raw) || string.IsNullOrEmpty(raw))
                return null;

            // Items are parsed in the order ArrayParser returns them, and the resulting list keeps
            // that order.
            return ArrayParser.Parse(raw).Select(e => OrderBy.Parse(e)).ToList();
        }
    }
}
