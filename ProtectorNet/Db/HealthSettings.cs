/*
 * Configuration for one health issue type, keyed by the type itself through Id. It holds an on/off
 * switch and an optional check interval, then separate action flags, thresholds, frequencies and
 * last-notification times for the warning and critical levels, plus a free-form settings string.
 */
using System;
using ProtectorNet.Health.Abstract;

namespace ProtectorNet.Db
{
    public class HealthSettings : IHealthSettings
    {
        public ProtectorNet.Health.Abstract.HealthIssueType Id { get; set; }

        public bool Enabled { get; set; }

        public TimeSpan? Interval { get; set; }

        // Warning
        public HealthActionFlags WarningActions { get; set; }

        public DateTime? LastWarningNotify { get; set; }

        public int WarningFrequency { get; set; }

        public int WarningValue { get; set; }

        // Critical
        public HealthActionFlags CriticalActions { get; set; }

        public DateTime? LastCritcalNotify { get; set; }

        public int CriticalFrequency { get; set; }

        public int CriticalValue { get; set; }

        public string Settings { get; set; }
    }
}
