/*
 * Builds a report request model from query-string values by reflection. It creates an instance of
 * the bound type, then reads the first query value whose key matches each public property name and
 * converts it according to the name. Properties starting with "Selected", and PartitionId, become
 * int lists. A fixed set of other names gets enum, date, int, string or OrderBy conversion. Any
 * other property, and any value that fails to parse, keeps its default.
 */
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace ProtectorNet.Reports
{
    public class ReportQueryModelBinder : IModelBinder
    {
        private delegate bool TryParser<T>(string value, out T val);
        public Task BindModelAsync(ModelBindingContext bindingContext)
        {

            var model = Activator.CreateInstance(bindingContext.ModelType);

            foreach (var prop in bindingContext.ModelType.GetProperties())
            {
                var pValue = bindingContext.ValueProvider.GetValue(prop.Name);
                // A key that is absent from the query leaves the property at the default set by
                // the type's parameterless constructor.
                if (pValue.FirstValue == null) continue;

                string value = pValue.FirstValue;
                // This test runs before the switch, so a property named, for example,
                // SelectedSites is always parsed as an int list and never reaches the cases below.
                if (prop.Name.StartsWith("Selected", StringComparison.OrdinalIgnoreCase) || prop.Name == "PartitionId")
                {
                    prop.SetValue(model, ParseStringArray<int>(value, int.TryParse));
                }
                else
                {
                    switch (prop.Name)
                    {
                        case "NotificationTypes":
                            //Selected Notification Types  
                            prop.SetValue(model, ParseStringArray(value));
                            break;
                        case "Status":
                            // Enum.TryParse also accepts numeric text, so "2" binds as Expired by
                            // declaration order.
                            if (Enum.TryParse<AlertStatus>(value!, out var res)) prop.SetValue(model, res);
                            break;
                        case "StartDate":
                        case "StopDate":
                            if (DateTime.TryParse(value, out var date)) prop.SetValue(model, date);
                            break;
                        case "TimeZone":
                            prop.SetValue(model, value);
                            break;
                        case "CurrentPage":
                        case "PageSize":
                            if (int.TryParse(value, out var res2)) prop.SetValue(model, res2);
                            break;
                        case "OrderBy":
                            prop.SetValue(model, ParseStringArray(value).Select(e => OrderBy.Parse(e)).ToList());
                            break;

                    }
                }
            }

            // Success is reported even when no property was bound, so the action always receives a
            // model.
            bindingContext.Result = ModelBindingResult.Success(model);
            return Task.CompletedTask;
        }

        private List<string> ParseStringArray(string value)
        {
            // Only bracketed text is split: "[3,7]" gives "3" and "7". Text that lacks either
            // bracket, and "[]", give an empty list. Entries are not trimmed, so "[a, b]" yields
            // "a" and " b".
            if (string.IsNullOrEmpty(value) || !value.StartsWith('[') || !value.EndsWith(']') || value.Length == 2)
                return new List<string>();
            string getNodes = value[1..(value.Length - 1)];
            return getNodes.Split(',', StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        /// <summary>
        /// Items the converter rejects are dropped rather than failing the bind, so "[1,x,3]" with
        /// int.TryParse gives [1,3].
        /// </summary>
        private List<T> ParseStringArray<T>(string value, TryParser<T> converter)
        => ParseStringArray(value)
            .SelectMany<string, T>(e => converter(e, out var val) ? new[] { val } : Array.Empty<T>())
            .ToList();
    }
}
