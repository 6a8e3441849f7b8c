/*
 * Two parallel shapes of a scheduled report email setting, with the same member names one for one.
 * The response form carries AttachementType, Type, Frequency and ReportLength as plain ints. The
 * request form types them as ReportAttachementType, ReportType, ReportEmailFrequency and
 * ReportLength. DayTime describes a start and stop time on a day, with an optional end day.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Health.Abstract;
using System.Text.Json.Serialization;

namespace ProtectorNet.Reports
{

    /// <summary>
    /// The four int members that the request types as ReportAttachementType, ReportType,
    /// ReportEmailFrequency and ReportLength reach clients here as numbers.
    /// </summary>
    public class ReportSettingResponseDTO
    {
        public int? Id { get; set; }
        public string Name { get; set; } = null!;
        public bool Disable { get; set; }
        public int AttachementType { get; set; }

        public int Type { get; set; }
        public int ReportTime { get; set; }
        public string? OrderBy { get; set; }
        public string Timezone { get; set; } = null!;
        public bool IncludeDeleted { get; set; }
        public int Frequency { get; set; }
        public int ReportLength { get; set; }
        public int? MonthDay { get; set; }
        public bool? InclusiveCustomDates { get; set; }
        public bool SendTestEmail { get; set; }
        public int? StartTime { get; set; }
        public int? StopTime { get; set; }
        public List<string>? NotificationTypes { get; set; }
        public List<int>? PartitionIds { get; set; }
        public List<int>? Sites { get; set; }
        public List<int>? DeviceIds { get; set; }
        public List<int>? AdminIds { get; set; }
        /// <summary>
        /// Each entry pairs a day with StartTime and StopTime, and can carry a separate EndDay.
        /// </summary>
        public List<DayTime>? DayTimes
        {
            get; set;
        }
        public List<System.DayOfWeek>? DailyDays
        {
            get; set;
        }
        public List<Month>? Months { get; set; }

        public List<int>? Areas { get; set; }
        public string? MusterCustomFilter { get; set; }
        public AlertStatus? AlertStatus { get; set; }
        public List<string>? HealthTypes { get; set; }
        public HealthStatus? HealthStatus { get; set; }
        public bool? AllowOvernight { get; set; }
        /// <summary>
        /// InReaders and OutReaders are declared non-nullable, yet start null, and they stay null
        /// unless a value is assigned.
        /// </summary>
        public List<int> InReaders { get; set; } = null!;
        public List<int> OutReaders { get; set; } = null!;
        public string? MotionRegion { get; set; }
        public int? LastXDays { get; set; }
        public List<int>? CCAdmins { get; set; }
    }


    /// <summary>
    /// Members match ReportSettingResponseDTO by name, so a value can be copied field for field.
    /// Only the four typed members need a conversion to or from int.
    /// </summary>
    public class ReportSettingsRequestDTO
    {
        public int? Id { get; set; }
        public string Name { get; set; } = null!;
        public bool Disable { get; set; }
        /// <summary>
        /// The spelling AttachementType matches the response member and the type name, so keep the
        /// names the same if they are ever changed.
        /// </summary>
        public ReportAttachementType AttachementType { get; set; }

        public ReportType Type { get; set; }
        public int ReportTime { get; set; }
        public string? OrderBy { get; set; }
        public string Timezone { get; set; } = null!;
        public bool IncludeDeleted { get; set; }
        public ReportEmailFrequency Frequency { get; set; }
        public ReportLength ReportLength { get; set; }
        public int? MonthDay { get; set; }
        public bool? InclusiveCustomDates { get; set; }
        public bool SendTestEmail { get; set; }
        public int? StartTime { get; set; }
        public int? StopTime { get; set; }
        public List<string>? NotificationTypes { get; set; }
        public List<int>? PartitionIds { get; set; }
        public List<int>? Sites { get; set; }
        public List<int>? DeviceIds { get; set; }
        public List<int>? AdminIds { get; set; }
        public List<DayTime>? DayTimes
        {
            get; set;
        }
        public List<System.DayOfWeek>? DailyDays
        {
            get; set;
        }
        public List<Month>? Months { get; set; }

        public List<int>? Areas { get; set; }
        public string? MusterCustomFilter { get; set; }
        public AlertStatus? AlertStatus { get; set; }
        public List<string>? HealthTypes { get; set; }
        public HealthStatus? HealthStatus { get; set; }
        public bool? AllowOvernight { get; set; }
        /// <summary>
        /// Like the response, these two lists start null despite their non-nullable type.
        /// </summary>
        public List<int> InReaders { get; set; } = null!;
        public List<int> OutReaders { get; set; } = null!;
        public string? MotionRegion { get; set; }
        public int? LastXDays { get; set; }
        public List<int>? CCAdmins { get; set; }
    }
    /// <summary>
    /// Day is required, while EndDay is nullable, so a window may name only its starting day.
    /// </summary>
    public class DayTime
    {
        public System.DayOfWeek Day { get; set; }
        public System.DayOfWeek? EndDay { get; set; }
        public int StartTime { get; set; }
        public int StopTime { get; set; }
    }
}
