/*
 * Turns a brace-wrapped text such as {"a":"b",c:d} into a dictionary, with one converter keyed by
 * strings and one keyed by integers. Both accept string sources, return null for null or empty
 * input, and return an empty dictionary when the braces are missing.
 */
using System.ComponentModel;
using System.Globalization;

namespace ProtectorNet.WebAPI;

[TypeConverter(typeof(Dictionary<string, string>))]
public class StringDictionaryTypeConverter : TypeConverter
{
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
    {
        if (sourceType == typeof(string))
        {
            return true;
        }

        return base.CanConvertFrom(context, sourceType);
    }
    public override object? ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
    {
        if (value is not string stringValue)
            return null;

        if (string.IsNullOrEmpty(stringValue))
            return null;

        if (!stringValue.StartsWith('{') || !stringValue.EndsWith('}'))
            return new Dictionary<string, string>();

        // For the input {}, the inner text is empty and RemoveEmptyEntries leaves no pairs, so the
        // result is an empty dictionary.
        var outString = stringValue[1..^1];

        // Entries split on commas and then on colons, and a part that starts with a quote loses
        // its first and last characters, so "a":"b" maps a to b. Spaces are kept, and a repeated
        // key makes ToDictionary throw.
        return outString
            .Split(',', StringSplitOptions.RemoveEmptyEntries)
                .Select(e => e.Split(':'))
                .ToDictionary(e => e[0].StartsWith('"') ? e[0][1..^1] : e[0], e => e[1].StartsWith('"') ? e[1][1..^1] : e[1]);
    }
}

[TypeConverter(typeof(Dictionary<int, string>))]
public class StringIntDictionaryTypeConverter : TypeConverter
{
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
    {
        if (sourceType == typeof(string))
        {
            return true;
        }

        return base.CanConvertFrom(context, sourceType);
    }
    public override object? ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
    {
        if (value is not string stringValue)
            return null;

        if (string.IsNullOrEmpty(stringValue))
            return null;

        if (!stringValue.StartsWith('{') || !stringValue.EndsWith('}'))
            return new Dictionary<int, string>();

        var outString = stringValue[1..^1];

        // Keys go through int.Parse after any quote stripping, so {"1":x,2:y} gives 1 to x and 2
        // to y, while a non-numeric key throws FormatException.
        return outString
            .Split(',', StringSplitOptions.RemoveEmptyEntries)
            .Select(e => e.Split(':'))
            .ToDictionary(e => e[0].StartsWith('"') ? int.Parse(e[0][1..^1]) : int.Parse(e[0]), e => e[1].StartsWith('"') ? e[1][1..^1] : e[1]);
    }
}
