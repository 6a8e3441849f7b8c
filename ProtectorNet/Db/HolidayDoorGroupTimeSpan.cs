/*
 * Soft-deletable time window inside a holiday door-group time zone, giving a door mode between a
 * start and a stop time. The mode is held in one private int that is exposed twice: as the typed
 * enum TimeSpanState for serialization, and as the mapped integer column TimeSpanStateVal. Minutes
 * from midnight are derived from the time of day, and the partition is found through the parent
 * time zone.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Lang;
using ProtectorNet.PanelChangeTracker;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Microsoft.EntityFrameworkCore;

namespace ProtectorNet.Db
{
    [DataContract]
    public class HolidayDoorGroupTimeSpan : ISoftDeletable, IAffectPanelChanges, IBelongToAPartitionIndirectly
    {
        /// <summary>
        /// Looks up the parent time zone by TimeZoneId and returns its PartitionId, or 0 when no
        /// matching time zone exists.
        /// </summary>
        public async System.Threading.Tasks.Task<int> GetPartitionId(MainDatabaseContext dbContext)
        {
            return await dbContext.HolidayDoorGroupTimeZones
                .Where(a => a.Id == TimeZoneId)
                .Select(a => a.PartitionId)
                .FirstOrDefaultAsync();
        }

        [IgnoreDataMember]
        [JsonIgnore]
        [NotMapped]
        public PanelChangeAffectsMethod AffectsChanges => PanelChangeAffectsMethod.ImmediateAccessPoint;

        [Key]
        [DataMember]
        public int Id { get; set; }

        /// <summary>
        /// StartTime, StopTime and TimeSpanLength are stored but not serialized. Clients see the
        /// derived minute offsets instead.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [IgnoreDataMember]
        [JsonIgnore]
        public DateTime StartTime { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [IgnoreDataMember]
        [JsonIgnore]
        public DateTime StopTime { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [IgnoreDataMember]
        [JsonIgnore]
        public int TimeSpanLength { get; set; }

        /// <summary>
        /// Enum view over timeSpanState. It is not mapped, so writing it changes the value stored
        /// through TimeSpanStateVal.
        /// </summary>
        [NotMapped]
        [DataMember]
        public DoorTimeZoneMode TimeSpanState
        {
            get => (DoorTimeZoneMode)timeSpanState;
            set => timeSpanState = (int)value;
        }

        /// <summary>
        /// Maps to a column named TimeSpanState and shares its backing field with the enum
        /// property.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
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
        public bool Deleted => !DeletedOn.HasValue ? false : true;

        [DataMember]
        public DateTime? DeletedOn { get; set; }

        /// <summary>
        /// Only the time of day counts. For example, 2012-01-01 08:30 gives 510.
        /// </summary>
        [NotMapped]
        [DataMember]
        public int StartMinFromMidnight => (int)(StartTime - StartTime.Date).TotalMinutes;

        /// <summary>
        /// A stop built from 1440 minutes lands on 2012-01-02 00:00, so this returns 0, not 1440.
        /// </summary>
        [NotMapped]
        [DataMember]
        public int StopMinFromMidnight => (int)(StopTime - StopTime.Date).TotalMinutes;

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DisplayName("TimeZone")]
        [ForeignKey("TimeZone")]
        public int TimeZoneId { get; set; }

        public virtual HolidayDoorGroupTimeZone TimeZone { get; set; }

        private int timeSpanState;

        public HolidayDoorGroupTimeSpan(DateTime startTime, DateTime stopTime, DoorTimeZoneMode state)
        {
            TimeSpanState = state;
            StartTime = startTime;
            StopTime = stopTime;
            TimeSpanState = state;
        }

        /// <summary>
        /// Minutes are added to a fixed base date. For example, 90 gives 01:30 on that day.
        /// TimeSpanLength is left at 0 by both constructors.
        /// </summary>
        public HolidayDoorGroupTimeSpan(int startTime, int stopTime, DoorTimeZoneMode state)
        {
            TimeSpanState = state;
            StartTime = new DateTime(2012, 1, 1).AddMinutes(startTime);
            StopTime = new DateTime(2012, 1, 1).AddMinutes(stopTime);
            TimeSpanState = state;
        }

        /// <summary>
        /// Protected, so code outside the class hierarchy must supply times and a mode through one
        /// of the other constructors.
        /// </summary>
        protected HolidayDoorGroupTimeSpan()
        {
        }
    }
}
