namespace ProtectorNet.WebAPI;

public static class ArrayParser
{
    /// <summary>
    /// Converts an array-ish string to List.
    /// 
    /// This is used primarily for extracting a list of values from query string, 
    /// since ASP.NET model binding in gen1 and gen2 controllers do not understand 
    /// array literals in the query string, e.g. 1,2,3 fails to parse, but ?array=1&array=2&array=3 works
    /// which is not possible to use in OpenAPI documentation tools. 
    /// 
    /// This parser first tests if provided string value is an array literal or not,
    /// if it is, then reads the values from that array literal, returning List.
    /// Otherwise, if the string value is an integer, returns List with that single element.
    /// 
    /// An empty List is returned if parsing fails.
    /// </summary>
    /// <param name="value">array literal or a single value</param>
    /// <returns>List of values</returns>
    public static List<string> Parse(string value)
    {
        if (string.IsNullOrEmpty(value) || !(value.StartsWith('[') && value.EndsWith(']')) || value.Length == 2)
        {
            if (int.TryParse(value, out var _))
                return new List<string> { value };

            return new List<string>();
        }

        var outString = value[1..^1];

        return outString.Split(',', StringSplitOptions.RemoveEmptyEntries).ToList();

    }

    public delegate bool TryParser<T>(string value, out T val);

    public static List<T> Parse<T>(string value, TryParser<T> converter) => Parse(value)
        .SelectMany(e => converter(e, out var p) ? new[] { p } : Array.Empty<T>())
        .ToList();
}
