/*
 * Holds one weekly recording slot of a schedule: a day of week, start and stop times, a length, a
 * recording mode and a time zone id. The stored DateTime values are not serialized; clients get
 * minutes after midnight and integer forms of the enums instead, all computed on read and not
 * mapped to columns.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using ProtectorNet.Cameras.Abstract.Enums;
using ProtectorNet.Lang;

namespace ProtectorNet.Db
{
    [DataContract]
    public class RecordingTimeSpan
    {
        [Key]
        [DataMember]
        public int Id { get; set; }

        /// <summary>
        /// Only the time of day is used by the derived minute values; the date part is dropped.
        /// </summary>
        [Required(
            ErrorMessageResourceName = "AttributeRequired",
            ErrorMessageResourceType = typeof(Validation))]
        [IgnoreDataMember]
        public DateTime StartTime { get; set; }

        [Required(
            ErrorMessageResourceName = "AttributeRequired",
            ErrorMessageResourceType = typeof(Validation))]
        [IgnoreDataMember]
        public DateTime StopTime { get; set; }

        [Required(
            ErrorMessageResourceName = "AttributeRequired",
            ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        public int TimeSpanLength { get; set; }

        [Required(
            ErrorMessageResourceName = "AttributeRequired",
            ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        public RecordingScheduleMode TimeSpanState { get; set; }

        /// <summary>
        /// Integer form of TimeSpanState for clients that cannot read the enum name.
        /// </summary>
        [NotMapped]
        [DataMember]
        public int TimeSpanStateVal { get => (int)TimeSpanState; }

        [Required(
            ErrorMessageResourceName = "AttributeRequired",
            ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        public DayOfWeek DayOfWeek { get; set; }

        /// <summary>
        /// Uses System.DayOfWeek numbering, Sunday 0 through Saturday 6.
        /// </summary>
        [NotMapped]
        [DataMember]
        public int DayOfWeekVal { get => (int)DayOfWeek; }

        /// <summary>
        /// Subtracts the date part and truncates to whole minutes, so 08:30:45 gives 510 and
        /// midnight gives 0.
        /// </summary>
        [NotMapped]
        [DataMember]
        public int StartMinFromMidnight { get => (int)(StartTime - StartTime.Date).TotalMinutes; }

        /// <summary>
        /// Same rule for the stop, so 23:59 gives 1439; no check ensures it exceeds the start.
        /// </summary>
        [NotMapped]
        [DataMember]
        public int StopMinFromMidnight { get => (int)(StopTime - StopTime.Date).TotalMinutes; }

        /// <summary>
        /// Not serialized, so a serialized slot does not carry its schedule back.
        /// </summary>
        public virtual RecordingSchedule Schedule { get; set; }

        [Required(
            ErrorMessageResourceName = "AttributeRequired",
            ErrorMessageResourceType = typeof(Validation))]
        public int TimeZoneId { get; set; }
    }
}
