/*
 * Builds a report query object from request values by reflection. It creates the target type, then
 * looks up a value for each public property by that property's name and converts it according to
 * the name. Properties with no value, no matching case or an unparsable value keep their
 * constructor defaults. No parse error is reported, and the result is set to Success whenever no
 * exception is thrown.
 */
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace ProtectorNet.WebServices.ReportsService;

public class ReportQueryModelBinder : IModelBinder
{
    /// <summary>
    /// Matches the shape of int.TryParse, so that method can be passed as the converter.
    /// </summary>
    private delegate bool TryParser<T>(string value, out T val);

    public Task BindModelAsync(ModelBindingContext bindingContext)
    {
        // The target type needs a public parameterless constructor; because it runs here, defaults
        // such as DateRangeReport's TimeZone survive when no value is supplied.
        object queryModel = Activator.CreateInstance(bindingContext.ModelType);

        foreach (System.Reflection.PropertyInfo prop in bindingContext.ModelType.GetProperties())
        {
            ValueProviderResult valueCallback = bindingContext.ValueProvider.GetValue(prop.Name);
            // Only the first value for a name is used, and missing keys leave the property
            // untouched.
            if (valueCallback.FirstValue == null)
            {
                continue;
            }

            string value = valueCallback.FirstValue;

            // Any property whose name starts with Selected, in any case, and PartitionId are read
            // as a bracketed list of ints, so the property must accept a List<int>.
            if (prop.Name.StartsWith("Selected", StringComparison.OrdinalIgnoreCase) || prop.Name == "PartitionId")
            {
                prop.SetValue(queryModel, ParseStringArray<int>(value, int.TryParse));
            }
            else
            {
                switch (prop.Name)
                {
                    case "NotificationTypes":
                        prop.SetValue(queryModel, ParseStringArray(value));
                        break;

                    // Parsing is case-sensitive, and Enum.TryParse also accepts numeric strings.
                    case "Status":
                        if (Enum.TryParse(value, out AlertStatus alertStatus))
                            prop.SetValue(queryModel, alertStatus);
                        break;

                    // DateTime.TryParse reads the date using the current culture's formats.
                    case "StartDate":
                    case "StopDate":
                        if (DateTime.TryParse(value, out DateTime date))
                            prop.SetValue(queryModel, date);
                        break;

                    case "TimeZone":
                        prop.SetValue(queryModel, value);
                        break;

                    case "CurrentPage":
                    case "PageSize":
                        if (int.TryParse(value, out int number))
                            prop.SetValue(queryModel, number);
                        break;

                    // For example, "[Name!,Date]" gives Name descending, then Date ascending.
                    case "OrderBy":
                        prop.SetValue(queryModel, ParseStringArray(value).Select(e => OrderBy.Parse(e)).ToList());
                        break;
                }
            }
        }

        bindingContext.Result = ModelBindingResult.Success(queryModel);

        return Task.CompletedTask;
    }

    private List<string> ParseStringArray(string value)
    {
        // Only a value wrapped in brackets with something inside is split. "[]", "a,b" and null
        // all yield an empty list. Empty items such as those in "[1,,2]" are dropped, and items
        // are not trimmed, so "[a, b]" gives "a" and " b".
        return (!string.IsNullOrEmpty(value) && value.StartsWith('[') && value.EndsWith(']') && value.Length != 2)
            ? value[1..^1].Split(',', StringSplitOptions.RemoveEmptyEntries).ToList()
            : new List<string>();
    }

    /// <summary>
    /// Items the converter rejects are dropped instead of failing the whole list, so "[3,x,5]"
    /// gives [3,5].
    /// </summary>
    private List<T> ParseStringArray<T>(string value, TryParser<T> converter) =>
        ParseStringArray(value).SelectMany(e => converter(e, out T val) ? new[] { val } : Array.Empty<T>()).ToList();
}
