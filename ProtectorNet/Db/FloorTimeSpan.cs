/*
 * Stores one span of a weekly floor schedule: a day of the week, a start and stop time of day, and
 * the floor mode to apply during it, belonging to one FloorTimeZone. Times are held as DateTime
 * values, but only their time of day is used; clients see them as minutes from midnight, while the
 * raw times and the length in seconds stay out of serialization. Day and mode each live in a
 * private int shared by an enum property and a mapped integer column. The span has no partition of
 * its own, so GetPartitionId reads it from the parent zone.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using ProtectorNet.PanelChangeTracker;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using ProtectorNet.ModelBinder;

namespace ProtectorNet.Db
{
    [DataContract]
    public class FloorTimeSpan : 
        ISoftDeletable,
        IAffectPanelChanges,
        IBelongToAPartitionIndirectly
    {
        private Int32 timeSpanState;
        
        private Int32 dayOfWeek;
        
        /// <summary>
        /// Looks up the parent zone by TimeZoneId and returns its PartitionId; FirstOrDefaultAsync
        /// yields 0 when no zone row matches.
        /// </summary>
        public async Task<Int32> GetPartitionId(MainDatabaseContext dbContext) 
            => await dbContext.FloorTimeZones.Where(a => a.Id == TimeZoneId).Select(a => a.PartitionId).FirstOrDefaultAsync();

        [IgnoreDataMember]
        [JsonIgnore]
        [NotMapped]
        public PanelChangeAffectsMethod AffectsChanges => PanelChangeAffectsMethod.AllFloorsInPartition;
        
        [Key]
        [DataMember]
        public int Id { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired" , ErrorMessageResourceType = typeof(Lang.Validation))]
        [IgnoreDataMember]
        [JsonIgnore]
        public DateTime StartTime { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired" , ErrorMessageResourceType = typeof(Lang.Validation))]
        [IgnoreDataMember]
        [JsonIgnore]
        public DateTime StopTime { get; set; }

        /// <summary>
        /// Span length in whole seconds, set by both constructors from stop minus start; for 08:00
        /// to 09:00 it is 3600.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired" , ErrorMessageResourceType = typeof(Lang.Validation))]
        [IgnoreDataMember]
        [JsonIgnore]
        public Int32 TimeSpanLength { get; set; }

        [NotMapped]
        [DataMember]
        public FloorTimeZoneMode TimeSpanState
        {
            get { return (FloorTimeZoneMode)timeSpanState; }
            set { timeSpanState = (int)value; }
        }

        [Required(ErrorMessageResourceName = "AttributeRequired" , ErrorMessageResourceType = typeof(Lang.Validation))]
        [DisplayName("TimeSpanState")]
        [Column("TimeSpanState")]
        [DataMember]
        public Int32 TimeSpanStateVal
        {
            get { return timeSpanState; }
            protected set { timeSpanState = value; }
        }

        [NotMapped]
        [IgnoreDataMember]
        [JsonIgnore]
        public bool Deleted
        {
            get
            {
                return DeletedOn.HasValue ? true : false;
            }
        }
        
        [DataMember]
        public DateTime? DeletedOn { get; set; }

        /// <summary>
        /// System.DayOfWeek numbers Sunday as 0 through Saturday as 6, and that number is what
        /// DayOfWeekVal stores in the DayOfWeek column.
        /// </summary>
        [NotMapped]
        [DataMember]
        public DayOfWeek DayOfWeek {
            get { return (DayOfWeek)dayOfWeek; }
            set { dayOfWeek = (int)value; }
        }

        [Required(ErrorMessageResourceName = "AttributeRequired" , ErrorMessageResourceType = typeof(Lang.Validation))]
        [DisplayName("DayOfWeek")]
        [Column("DayOfWeek")]
        [DataMember]
        public Int32 DayOfWeekVal
        {
            get { return dayOfWeek; }
            protected set { dayOfWeek = value; }
        }
        
        /// <summary>
        /// Minutes since midnight of StartTime, truncated: 08:30:45 gives 510. The date part is
        /// dropped, so any anchor date gives the same result.
        /// </summary>
        [NotMapped]
        [DataMember]
        public int StartMinFromMidnight => (int)(StartTime - StartTime.Date).TotalMinutes;

        [NotMapped]
        [DataMember]
        public int StopMinFromMidnight => (int)(StopTime - StopTime.Date).TotalMinutes;

        #region Foreign References

        public virtual FloorTimeZone TimeZone { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired" , ErrorMessageResourceType = typeof(Lang.Validation))]
        [DisplayName("TimeZone")]
        [ForeignKey("TimeZone")]
        public Int32 TimeZoneId { get; set; }

        #endregion

        #region Constructor

        public FloorTimeSpan() { }

        public FloorTimeSpan(
            DayOfWeek dow,
            DateTime start,
            DateTime stop,
            FloorTimeZoneMode state
        )
        {
            DayOfWeek = dow;
            StartTime = start;
            StopTime = stop;
            TimeSpanLength = (Int32)(StopTime - StartTime).TotalSeconds;
            TimeSpanState = state;
        }

        /// <summary>
        /// Takes minutes from midnight and places them on a fixed anchor date, so 0 and 1439 become
        /// 00:00 and 23:59, a length of 86340 seconds. A value of 1440 or more rolls onto the next
        /// day, so StartMinFromMidnight wraps back and 1440 reads as 0.
        /// </summary>
        public FloorTimeSpan(
            DayOfWeek dow,
            Int32 start,
            Int32 stop,
            FloorTimeZoneMode state
        )
        {
            DayOfWeek = dow;
            StartTime = new DateTime(2012, 1, 1).AddMinutes(start);
            StopTime = new DateTime(2012, 1, 1).AddMinutes(stop);
            TimeSpanLength = (Int32)(StopTime - StartTime).TotalSeconds;
            TimeSpanState = state;
        }

        #endregion

    }
}
