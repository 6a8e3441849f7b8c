/*
 * Declares the attributes that mark status properties and describe them. StatusMetadataCache reads
 * them by reflection. StatusAttribute flags a property and can list supported types and whether
 * its value persists. The warning and critical attributes list the values for those health levels,
 * and the boolean attribute names the labels for false and true. Every value list stores the
 * ToString of each argument, so enum members and numbers become text.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProtectorNet.StatusManager.Abstract
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class StatusAttribute : Attribute
    {
        public List<string> SupportedTypes { get; set; }
        public bool PersistValue { get; set; }

        public StatusAttribute()
        {
            SupportedTypes = new List<string>();
        }

        /// <summary>
        /// Each argument must be non-null, because ToString is called on every element.
        /// </summary>
        public StatusAttribute(params object[] supportedTypes)
        {
            SupportedTypes = new List<string>(supportedTypes.Select(e => e.ToString()));
        }

        public StatusAttribute(bool persistValue, params object[] supportedTypes)
        {
            PersistValue = persistValue;
            SupportedTypes = new List<string>(supportedTypes.Select(e => e.ToString()));
        }
    }

    /// <summary>
    /// These three attributes have no AttributeUsage, so the defaults apply: any target and at most
    /// one instance per element.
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
