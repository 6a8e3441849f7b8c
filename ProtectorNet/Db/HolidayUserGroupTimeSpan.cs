/*
 * Stores one span of a holiday user-group time zone: start and stop times of day plus a user mode,
 * linked to its HolidayUserGroupTimeZone by TimeZoneId. The date part of the times is ignored, and
 * only minutes past midnight are serialized, not the raw DateTimes. The mode is held in a single
 * int that is read both as UserTimeZoneMode and as the mapped TimeSpanState column. The partition
 * is found by querying the owning time zone.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Lang;
using ProtectorNet.PanelChangeTracker;

namespace ProtectorNet.Db
{
    [DataContract]
    public class HolidayUserGroupTimeSpan : ISoftDeletable, IAffectPanelChanges, IBelongToAPartitionIndirectly
    {
        /// <summary>
        /// Shared store behind TimeSpanState and TimeSpanStateVal, so writing through either one
        /// changes both.
        /// </summary>
        private int timeSpanState;

        /// <summary>
        /// Reads only the PartitionId of the time zone with this TimeZoneId; returns 0 if that zone
        /// is missing.
        /// </summary>
        public async Task<int> GetPartitionId(MainDatabaseContext dbContext)
        {
            return await dbContext.HolidayUserGroupTimeZones.Where(a => a.Id == TimeZoneId).Select(a => a.PartitionId)
                .FirstOrDefaultAsync();
        }
        [IgnoreDataMember]
        [JsonIgnore]
        [NotMapped]
        public PanelChangeAffectsMethod AffectsChanges => PanelChangeAffectsMethod.AffectChangesAndMaster;
        [DataMember]
        [Key]
        public int Id { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public DateTime StartTime { get; set; }
        [IgnoreDataMember]
        [JsonIgnore]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
        public DateTime StopTime { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
        public int TimeSpanLength { get; set; }


        /// <summary>
        /// Enum view that is not mapped, so persistence goes only through TimeSpanStateVal.
        /// </summary>
        [NotMapped]
        [DataMember]
        public UserTimeZoneMode TimeSpanState
        {
            get { return (UserTimeZoneMode) timeSpanState; }
            set { timeSpanState = (int) value; }
        }

        /// <summary>
        /// Mapped to the column TimeSpanState, which holds the raw int of the mode.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
        [DisplayName("TimeSpanState")]
        [Column("TimeSpanState")]
        [DataMember]
        public int TimeSpanStateVal
        {
            get { return timeSpanState; }
            set { timeSpanState = (int) value; }
        }

        [NotMapped]
        [IgnoreDataMember]
        [JsonIgnore]
        public bool Deleted
        {
            get { return DeletedOn.HasValue; }
        }

        [DataMember]
        public DateTime? DeletedOn { get; set; }

        [DataMember]
        [NotMapped]
        public int StartMinFromMidnight => (int)(StartTime - StartTime.Date).TotalMinutes;

        [DataMember]
        [NotMapped]
        public int StopMinFromMidnight => (int)(StopTime - StopTime.Date).TotalMinutes;

        [DisplayName("TimeZone")]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
        [ForeignKey("TimeZone")]
        [DataMember]
        public int TimeZoneId { get; set; }


        [IgnoreDataMember]
        [JsonIgnore]
        public virtual HolidayUserGroupTimeZone TimeZone { get; set; }

        public HolidayUserGroupTimeSpan(DateTime startTime, DateTime stopTime, UserTimeZoneMode state)
        {
            StartTime = startTime;
            StopTime = stopTime;
            TimeSpanState = state;

        }

        /// <summary>
        /// Minutes are added to 2012-01-01, so 480 gives 08:00; values of 1440 or more spill into
        /// the next day, and StopMinFromMidnight then wraps, e.g. 1440 reads back as 0.
        /// </summary>
        public HolidayUserGroupTimeSpan(int startTime, int stopTime, UserTimeZoneMode state)
        {
            StartTime = new DateTime(2012, 1, 1).AddMinutes(startTime);
            StopTime = new DateTime(2012, 1, 1).AddMinutes(stopTime);
            TimeSpanState = state;
        }

        protected HolidayUserGroupTimeSpan()
        { }


    }
}
