/*
 * Models time-zone schedule rows: each TimeZoneConfigurationItem names a schedule within a
 * partition, with its day, start time, mode and holiday, and lists its time spans. The two flat,
 * all-string classes hold rows laid out as PDF table columns, one column per weekday for regular
 * schedules and a single column for holiday schedules.
 */
using System;
using System.Collections.Generic;

namespace ProtectorNet.Reports
{
    public class TimeZoneConfigurationItem
    {
        public string PartitionName { get; set; }
        public int PartitionId { get; set; }
        public string Name { get; set; }
        public DayOfWeek DayOfWeek { get; set; }
        public DateTime StartTime { get; set; }
        public string Mode { get; set; }
        public string Holiday { get; set; }
        public List<TimeZoneConfigurationItemSpan> TimeSpans { get; set; }
        /// <summary>
        /// A span inherits every schedule field, including its own TimeSpans list. It adds an end
        /// time and raw numeric forms of the day and mode.
        /// </summary>
        public class TimeZoneConfigurationItemSpan : TimeZoneConfigurationItem
        {
            public int DayOfWeekRaw { get; set; }
            public DateTime EndTime { get; set; }
            public int ModeRaw { get; set; }
        }
    }
    public class ITimeZonePDF
    {
        public string Partitions { get; set; }
        public string Schedule { get; set; }
        public string Sunday { get; set; }
        public string Monday { get; set; }
        public string Tuesday { get; set; }
        public string Wednesday { get; set; }
        public string Thursday { get; set; }
        public string Friday { get; set; }
        public string Saturday { get; set; }
    }
    public class IHolidayPDF
    {
        public string Partition { get; set; }
        public string Schedule { get; set; }
        public string HolidaySchedule { get; set; }
    }
}
