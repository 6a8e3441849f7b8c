/*
 * Encodes a sort key as a column name with "!" marking descending. Parse removes every "!" and
 * sets Descending if any was present, so "Name!" gives Name descending, and ToString turns it back
 * into "Name!".
 */
namespace ProtectorNet.WebServices.ReportsService;

public struct OrderBy
{
    public string Column { get; set; }
    public bool Descending { get; set; }

    public override string ToString() => Column + (Descending ? "!" : "");

    public static OrderBy Parse(string json)
    {
        // Null or empty input yields a null Column sorted ascending.
        return new OrderBy()
        {
            Column = !string.IsNullOrEmpty(json) ? json.Replace("!", "", StringComparison.CurrentCultureIgnoreCase) : null,
            Descending = !string.IsNullOrEmpty(json) && json.Contains("!", StringComparison.CurrentCultureIgnoreCase)
        };
    }
}
