/*
 * Represents one custom-field filter as a field name, an operator and one or two values. It
 * converts the filter to and from a compact "Name=value" text in which marker characters around or
 * inside the value encode the operator: '*' for the text operators, '~' for the date-named ones
 * and '^' for the time-named ones. ToString and Parse use the same markers, so a value without
 * marker characters or '=' reads back with the operator it was written with.
 */
using System;
using System.Linq;

namespace ProtectorNet.Reports
{
    public struct CustomFieldQuery
    {
        public CustomFieldOperator Operator { get; set; }
        public string FieldName { get; set; }
        public string FieldValue { get; set; }
        public string FieldValue2 { get; set; }
        /// <summary>
        /// Appends the encoded value after "FieldName="; for example, Contains with "ab" on field
        /// Dept gives "Dept=*ab*", and Between with 10 and 20 gives "Dept=10~~20". An operator with
        /// no case here leaves only "Dept=".
        /// </summary>
        public override string ToString()
        {
            var result = FieldName + "=";
            switch(Operator)
            {
                case CustomFieldOperator.Contains:
                    result += "*" + FieldValue + "*";
                    break;
                case CustomFieldOperator.EndsWith:
                    result += FieldValue + "*";
                    break;
                case CustomFieldOperator.Equals:
                    result += FieldValue;
                    break;
                // StartsWith writes a leading '*' and EndsWith a trailing '*', and Parse maps
                // these back the same way.
                case CustomFieldOperator.StartsWith:
                    result += "*" + FieldValue;
                    break;
                case CustomFieldOperator.StartsOn:
                    result += "~" +FieldValue;
                    break;
                case CustomFieldOperator.StartsOnTime:
                    result += "^" + FieldValue;
                    break;
                case CustomFieldOperator.EndsOn:
                    result += FieldValue + "~";
                    break;
                case CustomFieldOperator.EndsOnTime:
                    result += FieldValue + "^";
                    break;
                // Only the two range operators use FieldValue2, which is placed after a doubled
                // marker.
                case CustomFieldOperator.BetweenTime:
                    result += FieldValue + "^^" + FieldValue2;
                    break;
                case CustomFieldOperator.Between:
                    result += FieldValue + "~~" + FieldValue2;
                    break;
                case CustomFieldOperator.EqualsDate:
                    result += "~" + FieldValue + "~";
                    break;
                case CustomFieldOperator.EqualsTime:
                    result += "^" + FieldValue + "^";
                    break;
            }
            return result;
        }
        /// <summary>
        /// Null or empty input returns a default query. Otherwise the trimmed text before the first
        /// '=' becomes the field name; with no '=' at all, the operator and values keep their
        /// defaults.
        /// </summary>
        public static CustomFieldQuery Parse(string stringData)
        {
            var result = new CustomFieldQuery();
            if(string.IsNullOrEmpty(stringData))
                return result;
            // Because the split is on every '=', only the part between the first and second '=' is
            // read as the value, and anything after a second '=' is dropped.
            var fields = stringData.Split('=');
            result.FieldName = fields[0].Trim();
            if(fields.Length > 1)
            {
                var val = fields[1].Trim();
                // Order matters here: markers on both ends are tested before a single leading or
                // trailing marker, so "*ab*" is Contains rather than StartsWith, and "~x~" is
                // EqualsDate rather than StartsOn. Only the whole value was trimmed, so spaces
                // inside the markers stay in FieldValue.
                if(val.Length > 1 && val.StartsWith("*", StringComparison.CurrentCultureIgnoreCase) && val.EndsWith("*", StringComparison.CurrentCultureIgnoreCase))
                {
                    result.Operator = CustomFieldOperator.Contains;
                    result.FieldValue = val.Substring(1, val.Length - 2);
                }
                else if (val.Length > 1 && val.StartsWith("~", StringComparison.CurrentCultureIgnoreCase) && val.EndsWith("~", StringComparison.CurrentCultureIgnoreCase))
                {
                    result.Operator = CustomFieldOperator.EqualsDate;
                    result.FieldValue = val.Substring(1, val.Length - 2);
                }
                else if (val.Length > 1 && val.StartsWith("^", StringComparison.CurrentCultureIgnoreCase) && val.EndsWith("^", StringComparison.CurrentCultureIgnoreCase))
                {
                    result.Operator = CustomFieldOperator.EqualsTime;
                    result.FieldValue = val.Substring(1, val.Length - 2);
                }
                else if (val.StartsWith("*", StringComparison.CurrentCultureIgnoreCase))
                {
                    result.Operator = CustomFieldOperator.StartsWith;
                    result.FieldValue = val.Substring(1, val.Length - 1);
                }
                else if (val.EndsWith("*", StringComparison.CurrentCultureIgnoreCase))
                {
                    result.Operator = CustomFieldOperator.EndsWith;
                    result.FieldValue = val.Substring(0, val.Length - 1);
                }
                else if (val.Contains("~~", StringComparison.CurrentCultureIgnoreCase))
                {
                    result.Operator = CustomFieldOperator.Between;
                    result.FieldValue = val.Substring(0, val.IndexOf('~', StringComparison.CurrentCultureIgnoreCase));
                    result.FieldValue2 = val.Substring(result.FieldValue.Length + 2);
                }
                else if (val.Contains("^^", StringComparison.CurrentCultureIgnoreCase))
                {
                    result.Operator = CustomFieldOperator.BetweenTime;
                    result.FieldValue = val.Substring(0, val.IndexOf('^', StringComparison.CurrentCultureIgnoreCase));
                    result.FieldValue2 = val.Substring(result.FieldValue.Length + 2);
                }
                else if (val.StartsWith("~", StringComparison.CurrentCultureIgnoreCase))
                {
                    result.Operator = CustomFieldOperator.StartsOn;
                    result.FieldValue = val.Substring(1,val.Length-1);
                }
                else if (val.StartsWith("^", StringComparison.CurrentCultureIgnoreCase))
                {
                    result.Operator = CustomFieldOperator.StartsOnTime;
                    result.FieldValue = val.Substring(1, val.Length - 1);
                }
                else if (val.EndsWith("~", StringComparison.CurrentCultureIgnoreCase))
                {
                    result.Operator = CustomFieldOperator.EndsOn;
                    result.FieldValue = val.Substring(0, val.Length - 1);
                }
                else if (val.EndsWith("^", StringComparison.CurrentCultureIgnoreCase))
                {
                    result.Operator = CustomFieldOperator.EndsOnTime;
                    result.FieldValue = val.Substring(0, val.Length - 1);
                }
                else
                {
                    result.Operator = CustomFieldOperator.Equals;
                    result.FieldValue = val;
                }
            }
            
            return result;
        }
    }
}
