/*
 * Converts a custom-field filter between its struct form and its text form. ToString writes the
 * field name, '=', and the value wrapped in the operator's markers. Parse splits the text on '='
 * and reads those markers back to choose the operator. Parse checks markers in a fixed order:
 * markers on both ends first, then a one-ended '*', then the doubled range separators, then a
 * one-ended '~' or '^', and finally falls back to Equals. The four properties are the only state,
 * with no shared or static data.
 */
using System;

namespace ProtectorNet.WebServices.ReportsService
{
    /// <summary>
    /// Text form of a custom-field filter, "FieldName=value". Markers around the value pick the
    /// operator: '*' for text matches, '~' for dates and '^' for times. A doubled marker between
    /// two values means a range.
    /// </summary>
    public struct CustomFieldQuery
    {
        /// <summary>
        /// Set by Parse from the markers it finds, and read by ToString to pick which marker layout
        /// to write.
        /// </summary>
        public CustomFieldOperator Operator { get; set; }
        public string FieldName { get; set; }
        public string FieldValue { get; set; }
        /// <summary>
        /// Only the range operators Between and BetweenTime fill this; it holds the text after the
        /// doubled marker.
        /// </summary>
        public string FieldValue2 { get; set; }

        /// <summary>
        /// Builds the same marker layout that Parse reads, so a query written here parses back to
        /// the same operator and values.
        /// </summary>
        public override string ToString()
        {
            string query = FieldName + "=";

            // If Operator matches none of the cases below, the result is just the name followed by
            // '=', with no value.
            switch (Operator)
            {
                case CustomFieldOperator.Contains:
                    query += "*" + FieldValue + "*";
                    break;
                case CustomFieldOperator.EndsWith:
                    query += FieldValue + "*";
                    break;
                case CustomFieldOperator.Equals:
                    query += FieldValue;
                    break;
                case CustomFieldOperator.StartsWith:
                    query += "*" + FieldValue;
                    break;
                case CustomFieldOperator.StartsOn:
                    query += "~" + FieldValue;
                    break;
                case CustomFieldOperator.StartsOnTime:
                    query += "^" + FieldValue;
                    break;
                case CustomFieldOperator.EndsOn:
                    query += FieldValue + "~";
                    break;
                case CustomFieldOperator.EndsOnTime:
                    query += FieldValue + "^";
                    break;
                case CustomFieldOperator.BetweenTime:
                    // Example: FieldName "Shift", FieldValue "8", FieldValue2 "17" gives
                    // "Shift=8^^17".
                    query += FieldValue + "^^" + FieldValue2;
                    break;
                case CustomFieldOperator.Between:
                    query += FieldValue + "~~" + FieldValue2;
                    break;
                case CustomFieldOperator.EqualsDate:
                    query += "~" + FieldValue + "~";
                    break;
                case CustomFieldOperator.EqualsTime:
                    query += "^" + FieldValue + "^";
                    break;
            }

            return query;
        }

        /// <summary>
        /// Null or empty input returns the default struct: null name and values, and the enum's
        /// default operator. Only the text between the first and second '=' is used as the value.
        /// Input without '=' sets just the field name.
        /// </summary>
        public static CustomFieldQuery Parse(string stringData)
        {
            CustomFieldQuery data = default;

            if (string.IsNullOrEmpty(stringData)) return data;

            // Split keeps every '=' segment, but only the first two are read below, so "A=b=c"
            // yields the name "A" and the value "b".
            var parts = stringData.Split('=');

            data.FieldName = parts[0].Trim();

            if (parts.Length > 1)
            {
                // Trimming strips spaces around the markers, so " *ab* " still reads as Contains
                // with the value "ab".
                var value = parts[1].Trim();

                // Checks for markers on both ends must run before the one-ended checks. Otherwise
                // "*abc*" would match the StartsWith branch and keep a trailing '*' in the value.
                if (value.Length > 1 && value.StartsWith("*", StringComparison.CurrentCultureIgnoreCase) && value.EndsWith("*", StringComparison.CurrentCultureIgnoreCase))
                {
                    data.Operator = CustomFieldOperator.Contains;
                    // Drops the first and last character, so "*ab*" gives "ab". The Length > 1
                    // guard stops a lone "*" from reaching here, where Substring(1, -1) would
                    // throw; instead it falls through to StartsWith and yields an empty value.
                    data.FieldValue = value.Substring(1, value.Length - 2);
                }
                else if (value.Length > 1 && value.StartsWith("~", StringComparison.CurrentCultureIgnoreCase) && value.EndsWith("~", StringComparison.CurrentCultureIgnoreCase))
                {
                    data.Operator = CustomFieldOperator.EqualsDate;
                    data.FieldValue = value.Substring(1, value.Length - 2);
                }
                else if (value.Length > 1 && value.StartsWith("^", StringComparison.CurrentCultureIgnoreCase) && value.EndsWith("^", StringComparison.CurrentCultureIgnoreCase))
                {
                    data.Operator = CustomFieldOperator.EqualsTime;
                    data.FieldValue = value.Substring(1, value.Length - 2);
                }
                else if (value.StartsWith("*", StringComparison.CurrentCultureIgnoreCase))
                {
                    data.Operator = CustomFieldOperator.StartsWith;
                    // "*ab" gives "ab". Only values without a trailing '*' get here, because the
                    // Contains check runs first.
                    data.FieldValue = value.Substring(1, value.Length - 1);
                }
                else if (value.EndsWith("*", StringComparison.CurrentCultureIgnoreCase))
                {
                    data.Operator = CustomFieldOperator.EndsWith;
                    data.FieldValue = value.Substring(0, value.Length - 1);
                }
                else if (value.Contains("~~", StringComparison.CurrentCultureIgnoreCase))
                {
                    data.Operator = CustomFieldOperator.Between;
                    // IndexOf finds the first '~'. For "5~~9" that is index 1, so FieldValue is
                    // "5".
                    data.FieldValue = value.Substring(0, value.IndexOf('~', StringComparison.CurrentCultureIgnoreCase));
                    // Adding 2 skips both separator characters: "5" has length 1, so the read
                    // starts at index 3 and FieldValue2 is "9".
                    data.FieldValue2 = value.Substring(data.FieldValue.Length + 2);
                }
                else if (value.Contains("^^", StringComparison.CurrentCultureIgnoreCase))
                {
                    data.Operator = CustomFieldOperator.BetweenTime;
                    // Works the same way as Between with '^': "8^^17" gives "8" and "17".
                    data.FieldValue = value.Substring(0, value.IndexOf('^', StringComparison.CurrentCultureIgnoreCase));
                    data.FieldValue2 = value.Substring(data.FieldValue.Length + 2);
                }
                else if (value.StartsWith("~", StringComparison.CurrentCultureIgnoreCase))
                {
                    // A leading '~' reaches here only when the value neither ends with '~' nor
                    // contains "~~", so "~5" gives StartsOn with the value "5".
                    data.Operator = CustomFieldOperator.StartsOn;
                    data.FieldValue = value.Substring(1, value.Length - 1);
                }
                else if (value.StartsWith("^", StringComparison.CurrentCultureIgnoreCase))
                {
                    data.Operator = CustomFieldOperator.StartsOnTime;
                    data.FieldValue = value.Substring(1, value.Length - 1);
                }
                else if (value.EndsWith("~", StringComparison.CurrentCultureIgnoreCase))
                {
                    data.Operator = CustomFieldOperator.EndsOn;
                    data.FieldValue = value.Substring(0, value.Length - 1);
                }
                else if (value.EndsWith("^", StringComparison.CurrentCultureIgnoreCase))
                {
                    data.Operator = CustomFieldOperator.EndsOnTime;
                    // "17^" gives EndsOnTime with "17". The earlier '^' checks have already
                    // claimed any value that starts with '^' or contains "^^".
                    data.FieldValue = value.Substring(0, value.Length - 1);
                }
                else
                {
                    // With no marker found, the trimmed value is kept as it is, including any '~'
                    // or '^' inside it that does not form a recognized pattern.
                    data.Operator = CustomFieldOperator.Equals;
                    data.FieldValue = value;
                }
            }
            return data;
        }
    }
}
