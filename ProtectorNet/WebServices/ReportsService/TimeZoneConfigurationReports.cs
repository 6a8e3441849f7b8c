using System;
using System.Collections.Generic;
using ProtectorNet.ModelBinder;

namespace ProtectorNet.WebServices.ReportsService
{
    /// <summary>
    /// Common base for every timezone list report request, whatever the output form.
    /// </summary>
    public class TimezoneConfigurationReportBase : ReportBase
    {
    }

    /// <summary>
    /// Gets timezone list report.
    /// </summary>
    public class TimeZoneConfigurationReport : TimezoneConfigurationReportBase
    {
    }

    /// <summary>
    /// Gets csv file for timezone list report.
    /// </summary>
    public class TimeZoneConfigurationReportCSV : TimezoneConfigurationReportBase
    {
    }

    /// <summary>
    /// Html version of the timezone list report.
    /// </summary>
    public class TimeZoneConfigurationReportHTML : TimezoneConfigurationReportBase
    {
    }

    /// <summary>
    /// Represents the result model for the timezone report.
    /// </summary>
    public class TimeZoneConfigurationReportResponse : ReportResponse<TimeZoneConfigurationItem>
    {
    }

    /// <summary>
    /// Represents an item in the timezone report result set.
    /// </summary>
    public class TimeZoneConfigurationItem
    {
        /// <summary>
        /// Each item describes one configured timezone and the partition it belongs to.
        /// </summary>
        public string Name { get; set; }
        public int PartitionId { get; set; }
        public string PartitionName { get; set; }
        public List<TimeZoneConfigurationItemSpan> TimeSpans { get; set; }

        /// <summary>
        /// Represents a single period in the timezone report result item.
        /// For type Absolute both DayOfWeek and Day should be null.
        /// For type Daily the day is null.
        /// For type Weekly none of the values is null.
        /// For type Holiday Day is null.
        /// </summary>
        public class TimeZoneConfigurationItemSpan
        {
            public DayOfWeek? DayOfWeek { get; set; }
            /// <summary>
            /// Keeps the stored numeric day next to the nullable enum, so a value is still reported
            /// when DayOfWeek is null.
            /// </summary>
            public int DayOfWeekRaw { get; set; }
            /// <summary>
            /// End of the period. It is read together with StartTime and with the nullability rules
            /// in the summary above.
            /// </summary>
            public DateTime EndTime { get; set; }
            public string Mode { get; set; }
            /// <summary>
            /// Numeric form of Mode, kept next to the display text.
            /// </summary>
            public int ModeRaw { get; set; }
            public DateTime StartTime { get; set; }
        }
    }
}
