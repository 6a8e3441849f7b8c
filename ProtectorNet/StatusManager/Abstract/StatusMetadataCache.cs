/*
 * Builds a lookup of rules for every tracked property of every BaseStatusEntity subclass, keyed by
 * property name and entity category. Load scans all assemblies loaded at that moment and derives
 * each class's category from its name. It then turns the status attributes on each property into a
 * StatusMetadata. UpdateState reads these entries to rate incoming values, so Load must run before
 * any update.
 */
using ProtectorNet.Health.Abstract;
using ProtectorNet.Lang;
using ProtectorNet.StatusManager.Abstract.Entities;
using ProtectorNet.StatusManager.Abstract.Enums;
using System.Reflection;

namespace ProtectorNet.StatusManager.Abstract
{
    public static class StatusMetadataCache
    {
        /// <summary>
        /// Keyed as property name, two colons, then category name, so the same property name in two
        /// categories gives two entries.
        /// </summary>
        static Dictionary<string, StatusMetadata> _propertyCache = new Dictionary<string, StatusMetadata>();
        public static bool TryGetPropertyMetadata(string propName, StatusEntityCategory category, out StatusMetadata metadata) => _propertyCache.TryGetValue($"{propName}::{category}", out metadata);

        public static IReadOnlyList<StatusMetadata> GetStates() => _propertyCache.Values.ToList();

        public static void Load()
        {
            var classesWithAttribute = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(s => s.GetTypes())
                .Where(p => typeof(BaseStatusEntity).IsAssignableFrom(p) && p.Name != "BaseStatusEntity");

            // Later calls return here once anything is cached, so entries are never added twice.
            if (_propertyCache.Count > 0) return;
            foreach (var type in classesWithAttribute)
            {
                StatusEntityCategory category;
                // The category is the class name without its last twelve characters, e.g.
                // XStatusEntity gives X; a remainder that is not a StatusEntityCategory name stops
                // the load with an exception.
                if (!Enum.TryParse(type.Name.Substring(0, type.Name.Length - 12), out category))
                    throw new InvalidOperationException("Class " + type.Name + " does not correspond to a StatusEntityCategory");
                var props = type.GetProperties();
                foreach (var prop in props)
                {
                    var propType = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;
                    string key = $"{prop.Name}::{category}";
                    var att = prop.GetCustomAttribute<StatusAttribute>();
                    // Properties without StatusAttribute are not states and get no entry.
                    if (att is null)
                        continue;
                    var warnAtt = prop.GetCustomAttribute<StatusWarningAttribute>();
                    var critAtt = prop.GetCustomAttribute<StatusCriticalAttribute>();
                    var boolAtt = prop.GetCustomAttribute<StatusBooleanAttribute>();
                    var warningMin = prop.GetCustomAttribute<StatusWarningMinAttribute>();
                    var criticalMin = prop.GetCustomAttribute<StatusCriticalMinAttribute>();
                    var settingAtt = prop.GetCustomAttribute<StatusSettingAttribute>();
                    var warningMax = prop.GetCustomAttribute<StatusWarningMaxAttribute>();

                    // Missing optional attributes leave the thresholds, setting and boolean keys
                    // null, while the value lists become empty so Contains can be called without
                    // checks.
                    var meta = new StatusMetadata
                    {
                        Id = prop.Name,
                        Category = category,
                        VariableType = propType,
                        Persist = att.PersistValue,
                        SupportedTypes = att.SupportedTypes,
                        FeatureVal = att.Feature,
                        FeatureStr = att.FeatureStr,
                        FalseKey = boolAtt?.FalseName,
                        TrueKey = boolAtt?.TrueName,
                        Warning = warnAtt?.WarningValues ?? new List<string>(),
                        Criticals = critAtt?.CriticalValues ?? new List<string>(),
                        WarningMinValue = warningMin?.MinValue,
                        CriticalMinValue = criticalMin?.MinValue,
                        HealthSetting = settingAtt?.Setting,
                        WarningMaxValue = warningMax?.MaxValue
                    };
                    // Add throws if the key already exists, for instance when two classes map to
                    // the same category and share a property name.
                    _propertyCache.Add(key, meta);
                }
            }
        }
    }
    /// <summary>
    /// Rules for one tracked property; UpdateState reads the value lists and thresholds, and tenant
    /// settings may overwrite the two minimums.
    /// </summary>
    public class StatusMetadata
    {
        public string Id { get; set; }
        public StatusEntityCategory Category { get; set; }
        public Type VariableType { get; set; }
        public bool Persist { get; set; }
        public List<string> SupportedTypes { get; set; }
        public List<string> Warning { get; set; }
        public List<string> Criticals { get; set; }
        public string FalseKey { get; set; }
        public string TrueKey { get; set; }

        public int? WarningMinValue { get; set; }
        public int? CriticalMinValue { get; set; }
        public HealthIssueType? HealthSetting { get; set; }
        public int? WarningMaxValue { get; set; }

        public int? FeatureVal {  get; set; }
        public string FeatureStr { get; set; }

        /// <summary>
        /// Maps each possible value to display text: enum members through the "{TypeName}_{member}"
        /// resources, booleans through the Bool_ keys.
        /// </summary>
        public Dictionary<string, string> GetLocalizedValues()
        {
            var returnVal = new Dictionary<string, string>();
            if (this.VariableType.IsEnum)
            {
                foreach (var val in Enum.GetValues(this.VariableType))
                {
                    returnVal.Add(val.ToString(), ProtectorNet.Lang.Enums.ResourceManager.GetString($"{this.VariableType.Name}_{val}"));
                }
            }
            else
            {
                // A boolean without both keys, or any other non-enum type, yields an empty map.
                if (string.IsNullOrEmpty(FalseKey) || string.IsNullOrEmpty(TrueKey))
                    return returnVal;
                returnVal.Add(false.ToString(), ProtectorNet.Lang.Enums.ResourceManager.GetString("Bool_" + FalseKey));
                returnVal.Add(true.ToString(), ProtectorNet.Lang.Enums.ResourceManager.GetString("Bool_" + TrueKey));
            }
            return returnVal;
        }
    }
}
