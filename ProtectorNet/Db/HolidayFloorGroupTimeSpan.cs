/*
 * Holds one timed segment of a holiday floor group time zone and the floor mode that applies
 * during it. Start and stop are stored as DateTime values where only the time of day counts, and
 * they are serialized as minutes from midnight. The mode lives in one int field shown both as an
 * enum and as the int column. The partition is resolved through the owning time zone.
 */
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Lang;
using ProtectorNet.PanelChangeTracker;
using System;
using ProtectorNet.CommonActors;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;

namespace ProtectorNet.Db
{
    [DataContract]
    public class HolidayFloorGroupTimeSpan : ISoftDeletable, IAffectPanelChanges, IBelongToAPartitionIndirectly
    {
        /// <summary>
        /// A single backing field for TimeSpanState and TimeSpanStateVal, so the enum and int views
        /// always agree.
        /// </summary>
        private int timeSpanState;

        /// <summary>
        /// Looks up the partition of the owning time zone by TimeZoneId; FirstOrDefaultAsync gives
        /// 0 when none exists.
        /// </summary>
        public async Task<int> GetPartitionId(MainDatabaseContext dbContext) =>
            await dbContext.HolidayFloorGroupTimeZones.Where(a => a.Id == TimeZoneId).Select(a => a.PartitionId).FirstOrDefaultAsync();

        [IgnoreDataMember]
        [JsonIgnore]
        [NotMapped]
        public PanelChangeAffectsMethod AffectsChanges => PanelChangeAffectsMethod.BothFloors;

        /// <summary>
        /// System's defined identifier
        /// </summary>
        [DataMember]
        [Key]
        public int Id { get; set; }

        /// <summary>
        /// Hidden from serialization; clients see StartMinFromMidnight instead, so the date part
        /// never leaves the server.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [IgnoreDataMember]
        [JsonIgnore]
        public DateTime StartTime { get; set; }

        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [IgnoreDataMember]
        [JsonIgnore]
        public DateTime StopTime { get; set; }

        /// <summary>
        /// No constructor here sets this, so it stays 0 unless assigned.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [IgnoreDataMember]
        [JsonIgnore]
        public int TimeSpanLength { get; set; }

        /// <summary>
        /// Enum view of the mode, neither stored nor mapped; casting does not check that the int is
        /// a defined mode.
        /// </summary>
        [NotMapped]
        [DataMember]
        public FloorTimeZoneMode TimeSpanState
        {
            get => (FloorTimeZoneMode)timeSpanState;
            set => timeSpanState = (int)value;
        }

        /// <summary>
        /// The mapped form of the mode, stored in the TimeSpanState column; both views are
        /// serialized.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DisplayName("TimeSpanState")]
        [Column("TimeSpanState")]
        [DataMember]
        public int TimeSpanStateVal
        {
            get => timeSpanState;
            set => timeSpanState = value;
        }

        [NotMapped]
        [IgnoreDataMember]
        [JsonIgnore]
        public bool Deleted => DeletedOn.HasValue;

        [DataMember]
        public DateTime? DeletedOn { get; set; }

        /// <summary>
        /// Example: a start of 13:45:50 gives 825, because the cast drops the seconds.
        /// </summary>
        [NotMapped]
        [DataMember]
        public int StartMinFromMidnight => (int)(StartTime - StartTime.Date).TotalMinutes;

        [NotMapped]
        [DataMember]
        public int StopMinFromMidnight => (int)(StopTime - StopTime.Date).TotalMinutes;

        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DisplayName("TimeZone")]
        [ForeignKey("TimeZone")]
        public int TimeZoneId { get; set; }
        public virtual HolidayFloorGroupTimeZone TimeZone { get; set; }

        /// <summary>
        /// Keeps the whole DateTime, but the minute properties read only its time of day.
        /// </summary>
        public HolidayFloorGroupTimeSpan(DateTime startTime, DateTime stopTime, FloorTimeZoneMode state)
        {
            TimeSpanState = state;
            StartTime = startTime;
            StopTime = stopTime;
            TimeSpanState = state;
        }

        /// <summary>
        /// Minutes are added to a fixed anchor date, so 90 gives 01:30. A value of 1440 rolls to
        /// the next day, and its minute property reads back as 0.
        /// </summary>
        public HolidayFloorGroupTimeSpan(int startTime, int stopTime, FloorTimeZoneMode state)
        {
            TimeSpanState = state;
            StartTime = new DateTime(2012, 1, 1).AddMinutes(startTime);
            StopTime = new DateTime(2012, 1, 1).AddMinutes(stopTime);
            TimeSpanState = state;
        }

        /// <summary>
        /// Leaves the mode at 0 and both times at DateTime.MinValue, which is midnight.
        /// </summary>
        public HolidayFloorGroupTimeSpan()
        {
        }
    }
}
