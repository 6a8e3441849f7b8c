/*
 * Attributes that mark status properties on entity classes and carry the rules
 * StatusMetadataCache.Load turns into StatusMetadata. StatusAttribute makes a property a tracked
 * state and sets which entity types and feature it applies to. The others add warning and critical
 * value lists, inclusive minimum and exclusive maximum thresholds, a tenant setting that can
 * replace the minimums, and the resource names for boolean values.
 */
using ProtectorNet.Health.Abstract;
using ProtectorNet.StatusManager.Abstract.Enums;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProtectorNet.StatusManager.Abstract
{
    /// <summary>
    /// Only properties carrying this attribute are tracked; without it the other attributes on a
    /// property are ignored.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class StatusAttribute: Attribute
    {
        public List<string> SupportedTypes { get; set; }
        public bool PersistValue { get; set; }

        public int? Feature { get; set; }
        public string FeatureStr { get; set; }
        public StatusAttribute()
        {
            SupportedTypes = new List<string>();
        }
        /// <summary>
        /// Each supported type is stored through ToString, so enum arguments are kept by name and
        /// compared with an entity's EntityType string.
        /// </summary>
        public StatusAttribute(params object[] supportedTypes)
        {
            SupportedTypes = new List<string>(supportedTypes.Select(e => e.ToString()));
        }

        public StatusAttribute(bool persistValue, params object[] supportedTypes)
        {
            this.PersistValue = persistValue;
            SupportedTypes = new List<string>(supportedTypes.Select(e => e.ToString()));
        }
        /// <summary>
        /// The door or panel flag is kept both as its int value, which HasFeature tests, and by
        /// name.
        /// </summary>
        public StatusAttribute(bool persistValue, DoorFeatures featureVal ,params object[] supportedTypes)
        {
            this.PersistValue = persistValue;
            this.Feature = (int) featureVal;
            this.FeatureStr = featureVal.ToString();
            SupportedTypes = new List<string>(supportedTypes.Select(e => e.ToString()));
        }
        public StatusAttribute(bool persistValue, PanelFeatures featureVal, params object[] supportedTypes)
        {
            this.PersistValue = persistValue;
            this.Feature = (int)featureVal;
            this.FeatureStr = featureVal.ToString();
            SupportedTypes = new List<string>(supportedTypes.Select(e => e.ToString()));
        }
    }
    /// <summary>
    /// Values are stored through ToString and matched exactly against the state's string value.
    /// </summary>
    public sealed class StatusWarningAttribute : Attribute
    {
        public List<string> WarningValues { get; set; }
        public StatusWarningAttribute(params object[] warningValues)
        {
            WarningValues = new List<string>(warningValues.Select(e => e.ToString()));
        }
    }
    public sealed class StatusCriticalAttribute : Attribute
    {
        public List<string> CriticalValues { get; set; }
        public StatusCriticalAttribute(params object[] criticalValues)
        {
            CriticalValues = new List<string>(criticalValues.Select(e => e.ToString()));
        }
    }
    /// <summary>
    /// A value that parses as int and is at or below MinValue is Warning.
    /// </summary>
    public sealed class StatusWarningMinAttribute : Attribute
    {
        public int MinValue { get; set; }
        public StatusWarningMinAttribute(int minValue)
        {
            MinValue = minValue;
        }
    }
    /// <summary>
    /// A value that parses as int and is strictly above MaxValue is Warning.
    /// </summary>
    public sealed class StatusWarningMaxAttribute : Attribute
    {
        public int MaxValue { get; set; }
        public StatusWarningMaxAttribute(int maxValue)
        {
            MaxValue = maxValue;
        }
    }
    /// <summary>
    /// A value that parses as int and is at or below MinValue is Critical, overriding the warning
    /// minimum.
    /// </summary>
    public sealed class StatusCriticalMinAttribute : Attribute
    {
        public int MinValue { get; set; }
        public StatusCriticalMinAttribute(int minValue)
        {
            MinValue = minValue;
        }
    }
    /// <summary>
    /// Names the tenant health setting whose nonzero warning and critical values replace the
    /// minimum thresholds.
    /// </summary>
    public sealed class StatusSettingAttribute : Attribute
    {
        public HealthIssueType? Setting { get; set; }
        public StatusSettingAttribute(HealthIssueType setting)
        {
            Setting = setting;
        }
    }
    /// <summary>
    /// Names the Bool_ resources used for false and true in GetLocalizedValues.
    /// </summary>
    public sealed class StatusBooleanAttribute : Attribute
    {
        public string FalseName { get; set; }
        public string TrueName { get; set; }
        public StatusBooleanAttribute(string falseName, string trueName)
        {
            FalseName = falseName;
            TrueName = trueName;
        }
    }
}
