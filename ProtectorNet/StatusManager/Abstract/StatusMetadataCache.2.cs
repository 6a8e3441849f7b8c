/*
 * Load fills a static lookup of state metadata, keyed by property name and entity category, from
 * status attributes found by reflection. It scans all loaded assemblies for types assignable to
 * BaseStatusEntity, other than the one named BaseStatusEntity. It maps each class name to a
 * category and records every property that has StatusAttribute, together with its warning,
 * critical and boolean attributes. TryGetPropertyMetadata and GetStates read the result, and
 * GetLocalizedValues turns a state's possible values into localized text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ProtectorNet.Lang;

namespace ProtectorNet.StatusManager.Abstract
{
    public static class StatusMetadataCache
    {
        /// <summary>
        /// This is a plain dictionary with no locking, so Load must finish before readers use it.
        /// Calling Load a second time throws on the first key, because Add rejects duplicates.
        /// </summary>
        private static Dictionary<string, StatusMetadata> _propertyCache = new Dictionary<string, StatusMetadata>();

        public static bool TryGetPropertyMetadata(string propName, StatusEntityCategory category, out StatusMetadata metadata)
        {
            // Keys join the property name and the category, for example "Status::Door", so one
            // property name can have different metadata in each category.
            return _propertyCache.TryGetValue($"{propName}::{category}", out metadata);
        }

        public static IReadOnlyList<StatusMetadata> GetStates()
        {
            // Returns a new list of every entry in dictionary enumeration order; later loads do
            // not change it.
            return _propertyCache.Values.ToList();
        }

        public static void Load()
        {
            // Only assemblies already loaded into the domain are scanned, and GetTypes throws
            // ReflectionTypeLoadException if an assembly's types cannot all be loaded.
            IEnumerable<Type> types = AppDomain.CurrentDomain.GetAssemblies().SelectMany(s => s.GetTypes())
                .Where(p => typeof(BaseStatusEntity).IsAssignableFrom(p) && p.Name != "BaseStatusEntity");

            foreach (Type type in types)
            {
                // Drops the last twelve characters, so DoorStatusEntity gives Door. A shorter name
                // makes Substring throw ArgumentOutOfRangeException. A remainder that is not a
                // member name, including an empty one, throws here, and the parse is
                // case-sensitive.
                if (!Enum.TryParse(type.Name.Substring(0, type.Name.Length - 12), out StatusEntityCategory category))
                    throw new InvalidOperationException($"Class {type.Name} does not correspond to a StatusEntityCategory");

                // GetProperties returns public instance and static properties, inherited ones
                // included, so an inherited status property is registered again under each
                // subclass's category.
                PropertyInfo[] properties = type.GetProperties();

                foreach (PropertyInfo property in properties)
                {
                    // Nullable types are unwrapped, so an enum property declared nullable still
                    // records the enum type and GetLocalizedValues treats it as an enum.
                    Type propType = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                    string dictKey = $"{property.Name}::{category}";

                    StatusAttribute statusAttribute = property.GetCustomAttribute<StatusAttribute>();

                    if (statusAttribute == null)
                        continue;

                    StatusWarningAttribute warningAttribute = property.GetCustomAttribute<StatusWarningAttribute>();

                    StatusCriticalAttribute criticalAttribute = property.GetCustomAttribute<StatusCriticalAttribute>();

                    StatusBooleanAttribute boolAttribute = property.GetCustomAttribute<StatusBooleanAttribute>();

                    // A missing warning or critical attribute gives an empty list, not null. A
                    // missing boolean attribute leaves both label keys null.
                    StatusMetadata meta = new StatusMetadata
                    {
                        Id = property.Name,
                        Category = category,
                        VariableType = propType,
                        Persist = statusAttribute.PersistValue,
                        SupportedTypes = statusAttribute.SupportedTypes,
                        FalseKey = boolAttribute?.FalseName,
                        TrueKey = boolAttribute?.TrueName,
                        Warning = warningAttribute?.WarningValues ?? new List<string>(),
                        Criticals = criticalAttribute?.CriticalValues ?? new List<string>()
                    };

                    _propertyCache.Add(dictKey, meta);
                }
            }
        }
    }

    /// <summary>
    /// Describes one status property of one entity category as Load built it from its attributes.
    /// </summary>
    public class StatusMetadata
    {
        public string Id { get; set; }

        public StatusEntityCategory Category { get; set; }

        public Type VariableType { get; set; }

        public bool Persist { get; set; }

        /// <summary>
        /// Defines any supported types for a specific entity category..
        /// </summary> 
        public List<string> SupportedTypes { get; set; }

        public List<string> Warning { get; set; }

        public List<string> Criticals { get; set; }

        public string FalseKey { get; set; }

        public string TrueKey { get; set; }

        /// <summary>
        /// Maps each raw value's string form to localized text from the Enums resource manager. For
        /// an enum, every member maps under the key "TypeName_Member", and members that share a
        /// value give the same name and make Add throw. For any other type, "False" and "True" map
        /// under "Bool_" plus the label key, but only when both keys are set, otherwise the result
        /// is empty. A missing resource gives a null value.
        /// </summary>
        public Dictionary<string, string> GetLocalizedValues()
        {
            var dictionary = new Dictionary<string, string>();

            if (VariableType.IsEnum)
            {
                foreach (object enumVal in Enum.GetValues(VariableType))
                    dictionary.Add(enumVal.ToString(), ProtectorNet.Lang.Enums.ResourceManager.GetString($"{VariableType.Name}_{enumVal}"));
            }
            else
            {
                if(string.IsNullOrEmpty(FalseKey) || string.IsNullOrEmpty(TrueKey))
                    return dictionary;

                dictionary.Add(false.ToString(), ProtectorNet.Lang.Enums.ResourceManager.GetString($"Bool_{FalseKey}"));
                dictionary.Add(true.ToString(), ProtectorNet.Lang.Enums.ResourceManager.GetString($"Bool_{TrueKey}"));
            }

            return dictionary;
        }
    }
}
