/*
 * Builds localized text for one administrative activity record. Generate picks a resource
 * template, fills the fixed placeholders, then fills {ParamN} or {ParamN:Type} placeholders from
 * the comma-separated ActivityParams. ParseChanges deserializes the JSON change list and
 * translates each entry's property name and values. Generate then joins those entries into the
 * {Changes} text. Every resource lookup falls back to the raw key and logs a warning instead of
 * failing, and enum types are found by simple name through reflection over the loaded assemblies.
 */
using Newtonsoft.Json;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using System.Reflection;
using System.Text.RegularExpressions;
using ProtectorNet.Lang;
using Microsoft.Extensions.Logging;

namespace ProtectorNet.AdminActivity
{
    public class AdminActivityMessageGenerator : IAdminActivityMessageGenerator
    {
        /// <summary>
        /// Group 1 captures the index digits and group 2 an optional type name after a colon:
        /// "{Param2:TriggerType}" yields "2" and "TriggerType", while "{Param1}" yields "1" and an
        /// empty group 2.
        /// </summary>
        private const string PARAMS_REGEX = @"\{Param(\d+)[:]?(\w+?)?\}";
        private readonly ILogger<AdminActivityMessageGenerator> _logger;

        #region public

        public AdminActivityMessageGenerator(ILogger<AdminActivityMessageGenerator> logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Generate human readable message from an administrative activity log and its related information
        /// </summary>
        /// <param name="activityLog"></param>
        /// <param name="timeZone">Timezone to be used to display dates with time, in text format</param>
        /// <param name="includeChanges">Include changes associated to the message</param>
        /// <param name="minifyRelated">Use a shorter wording for the message</param>
        /// <returns></returns>
        public string Generate(AdministrativeActivity activityLog, string timeZone, bool includeChanges = true, bool minifyRelated = false)
        {
            // The short wording is used only for records that have a parent, so a top-level record
            // always gets the full template even when minifyRelated is true.
            bool shortTemplate = minifyRelated && activityLog.ParentId.HasValue;
            var msgTemplate = GetMessageTemplate(activityLog.ActivityType, shortTemplate);

            string targetTypeName = GetPropType(activityLog.TargetType);
            string childTypeName = GetPropType(activityLog.ChildType);

            // If the Administrator navigation was not loaded with the record, the message shows
            // the numeric administrator id instead of a name.
            string admin = activityLog.Administrator?.Name;
            if(string.IsNullOrEmpty(admin))
            {
                _logger.LogWarning("Generate called without Administrator included on log");
                admin = activityLog.AdministratorId.ToString();
            }

            // Generate string for changes
            string changesStr = string.Empty;
            // Each change renders as "Property: old -> new", or "Property: new" when the original
            // is empty; for example Name changing from A to B gives "Name: A -> B", and entries
            // are joined with ", ".
            if (includeChanges && !string.IsNullOrEmpty(activityLog.Changes))
                changesStr = String.Join(", ", ParseChanges(activityLog.Changes, timeZone).Select(e => e.Property + ": " + (!string.IsNullOrEmpty(e.OriginalValue) ? e.OriginalValue + " -> " : "") + e.NewValue));

            // Replace known params (including tags)
            string result = msgTemplate
                .Replace("{Admin}", admin)
                .Replace("{TargetType}", targetTypeName)
                .Replace("{TargetName}", activityLog.TargetName)
                .Replace("{ChildType}", childTypeName)
                .Replace("{ChildName}", activityLog.ChildName)
                .Replace("{IpAddress}", activityLog.IpAddress)
                .Replace("{Changes}", changesStr);

            // Replace custom params
            if (!string.IsNullOrEmpty(activityLog.ActivityParams))
            {
                // Parameters are split on every comma, so a value that itself contains a comma
                // spills into the following index.
                string[] @params = activityLog.ActivityParams.Split(',');
                var paramsRsx = Regex.Matches(result, PARAMS_REGEX);
                foreach (var param in paramsRsx)
                {
                    if (!int.TryParse(((Match)param).Groups[1].Value, out int paramIndex))
                        continue;
                    // Indexes are 1-based: with ActivityParams "x,y", {Param2} becomes "y" and
                    // {Param3} becomes an empty string.
                    var paramValue = paramIndex <= @params.Length ? @params[paramIndex - 1] : string.Empty;
                    string? dataType = null;
                    // This regex always reports three groups, so this block always runs; dataType
                    // is an empty string when there is no type suffix, which the rebuild below
                    // relies on.
                    if (((Match)param).Groups.Count > 2)
                    {
                        //Caution!!!!!Activity params can have values like Param1:Type, Param2:TriggerType (enum) ,
                        dataType = ((Match)param).Groups[2].Value;
                        // The suffix "Type" translates an entity type name through the "Type_"
                        // resources, and any other suffix is treated as an enum type name.
                        if (dataType == "Type")
                            paramValue = GetPropType(paramValue);
                        else if (!string.IsNullOrEmpty(dataType))
                            paramValue = GetEnumValue(dataType, paramValue);
                    }
                    // Rebuilds the exact placeholder text, for example "{Param2:TriggerType}", so
                    // that Replace substitutes every occurrence of that same placeholder at once.
                    var replaceParam = "{Param" + paramIndex + (string.IsNullOrEmpty(dataType) ? "" : ":" + dataType) + "}";
                    result = result.Replace(replaceParam, paramValue);
                }
            }
            return result;
        }

        /// <summary>
        /// Parse changes from string to properly localized changes. Translates property names, enum values, boolean values and local datetimes values
        /// </summary>
        /// <param name="changes">List of changes in JSON serialized format</param>
        /// <param name="timeZone">Timezone to show date time values</param>
        /// <returns></returns>
        public List<AdminActivityChange> ParseChanges(string changes, string timeZone)
        {
            // The input must be a JSON array of AdminActivityChange; a JSON null gives an empty
            // list.
            List<AdminActivityChange>? dtoResult = JsonConvert.DeserializeObject<List<AdminActivityChange>>(changes);
            if (dtoResult == null)
                return new List<AdminActivityChange>();

            // FindSystemTimeZoneById throws TimeZoneNotFoundException for an unknown id, and it
            // does so even when no entry holds a date.
            TimeZoneInfo tz = TimeZoneInfo.FindSystemTimeZoneById(timeZone);
            // Only the exact strings "True" and "False" are matched, because dictionary lookup
            // here is case-sensitive.
            Dictionary<string,string> boolValues = new() { {"True", Lang.Generic.Yes}, { "False", Lang.Generic.No } };
            foreach (var change in dtoResult)
            {
                change.Property = GetPropName(change.Property);
                // Values of a typed enum change go only through enum translation and never through
                // the yes/no or date handling.
                if (!string.IsNullOrEmpty(change.EnumType))
                {
                    change.OriginalValue = GetEnumValue(change.EnumType, change.OriginalValue);
                    change.NewValue = GetEnumValue(change.EnumType, change.NewValue);
                }
                else
                {
                    // A value that parses as a DateTime is taken as UTC and shown in the requested
                    // zone, unless it contains a digit, a hyphen and another digit, in which case
                    // it is left as written.
                    if (!string.IsNullOrEmpty(change.NewValue) && boolValues.ContainsKey(change.NewValue))
                        change.NewValue = boolValues[change.NewValue];
                    else if(DateTime.TryParse(change.NewValue, out var dateUTC) && !Regex.IsMatch(change.NewValue, @"\d\s*-\s*\d"))
                        change.NewValue = TimeZoneInfo.ConvertTimeFromUtc(dateUTC, tz).ToString();

                    // Original values get the same yes/no and date treatment as new values,
                    // handled separately because either one may be empty.
                    if (!string.IsNullOrEmpty(change.OriginalValue) && boolValues.ContainsKey(change.OriginalValue))
                        change.OriginalValue = boolValues[change.OriginalValue];
                    else if (DateTime.TryParse(change.OriginalValue, out var dateUTC) && !Regex.IsMatch(change.OriginalValue, @"\d\s*-\s*\d"))
                        change.OriginalValue = TimeZoneInfo.ConvertTimeFromUtc(dateUTC, tz).ToString();
                }
            }
            return dtoResult;
        }

        #endregion

        #region private

        /// <summary>
        /// With minify set, this tries the "&lt;Type&gt;_Short" resource first and falls back to
        /// the full "&lt;Type&gt;" resource; if both are missing, it logs a warning and builds a
        /// generic template from the enum name.
        /// </summary>
        private string GetMessageTemplate(ActivityType type, bool minify)
        {
            string result = string.Empty;
            if(minify)
                result = Lang.AdministrativeLog.ResourceManager.GetString(type.ToString()+"_Short");
            if (!string.IsNullOrEmpty(result))
                return result;
            result = Lang.AdministrativeLog.ResourceManager.GetString(type.ToString());
            if (string.IsNullOrEmpty(result))
            {
                _logger.LogWarning("Missing Activity Type {ActivityType} in AdministrativeLog resources", type);
                result = "{Admin} " + type.ToString() + " {TargetType} {TargetName}";
            }
            return result;
        }

        private string GetPropName(string prop)
        {
            if (string.IsNullOrEmpty(prop))
                return string.Empty;

            // Maps both spellings to one resource key, so "Timezone" and "TimeZone" look up
            // "Prop_TimeZone".
            if (prop == "Timezone") prop = "TimeZone";
            string result = Lang.PropName.ResourceManager.GetString("Prop_" + prop);
            if (!string.IsNullOrEmpty(result))
                return result;
            _logger.LogWarning("Missing property name resource for {prop}", prop);
            return prop;
        }

        /// <summary>
        /// Translates an entity type name using the "Type_&lt;name&gt;" resource, returning an
        /// empty string for null or empty input and the raw name when the resource is missing.
        /// </summary>
        private string GetPropType(string propType)
        {
            if (string.IsNullOrEmpty(propType))
                return string.Empty;

            string result = Lang.PropName.ResourceManager.GetString("Type_" + propType);
            if (!string.IsNullOrEmpty(result))
                return result;
            _logger.LogWarning("Missing property type resource for {propType}", propType);
            return propType;
        }

        private string GetEnumValue(string enumType, string key)
        {
            if (string.IsNullOrEmpty(enumType) || string.IsNullOrEmpty(key))
                return key;

            // ACETriggerType values share the TriggerType enum and its resources.
            if (enumType == "ACETriggerType") enumType = "TriggerType";

            // For a [Flags] enum, the key is split on ", " and each part is looked up as
            // "<Enum>_<Part>"; a part without a resource keeps its raw name, with no warning.
            bool isFlag = GetEnumType(enumType)?.GetCustomAttribute<FlagsAttribute>() != null;
            //This will work if key has more than one comma separated enum values
            if (isFlag)
            {
                var result = key.Split(", ").Select(e => Lang.Enums.ResourceManager.GetString(enumType + "_" + e) ?? e);
                return string.Join(", ", result);
            }

            // A numeric key is first turned into the member name, so "2" becomes the name of the
            // member whose value is 2; an undefined number, or an enum type that is not found,
            // keeps the digits.
            if (int.TryParse(key, out var intKey))
            {
                var enumTypeToCheck = GetEnumType(enumType);
                if (enumTypeToCheck != null)
                    key = Enum.GetName(enumTypeToCheck, intKey!) ?? key;
            }

            string simpleResult = Lang.Enums.ResourceManager.GetString(enumType + "_" + key);
            if (!string.IsNullOrEmpty(simpleResult))
                return simpleResult;

            _logger.LogWarning("Missing enum resource for {enumType}_{key}", enumType, key);
            return key;

        }

        /// <summary>
        /// Scans every type of every loaded assembly on each call, and the first enum whose simple
        /// name matches wins regardless of namespace.
        /// </summary>
        private Type? GetEnumType(string enumType)
        {
            return AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(e => e.GetTypes())
                .FirstOrDefault(e => e.IsEnum && e.Name == enumType);
        }
        
        #endregion
    }
}
