/*
 * Holds one timed block of a weekday in a user time zone: start and stop times, a UserTimeZoneMode
 * state and a length in seconds. The enum properties DayOfWeek and TimeSpanState are unmapped
 * views over private int fields that the mapped DayOfWeekVal and TimeSpanStateVal also read and
 * write, so each pair always agrees. Partition lookups go through the owning zone.
 */
using System;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.PanelChangeTracker;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using ProtectorNet.Lang;

namespace ProtectorNet.Db
{
    [DataContract]
    public class UserTimeSpan : ISoftDeletable,IAffectPanelChanges,IBelongToAPartitionIndirectly
    {
        private int timeSpanState;
        private int dayOfWeek;
        /// <summary>
        /// Looks up the owning zone by TimeZoneId and returns its PartitionId, or 0 when no zone
        /// has that id.
        /// </summary>
        public async Task<int> GetPartitionId(MainDatabaseContext dbContext)
        {
            return await dbContext.UserTimeZones.Where(a => a.Id == TimeZoneId).
                Select(a => a.PartitionId).FirstOrDefaultAsync();
        }

        [IgnoreDataMember]
        [JsonIgnore]
        [NotMapped]
        public PanelChangeAffectsMethod AffectsChanges => PanelChangeAffectsMethod.AffectsNothing;

        [Key]
        [DataMember]
        public int Id { get; set; }
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DataMember]
        public DateTime StartTime { get; set; }
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DataMember]
        public DateTime StopTime { get; set; }
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [IgnoreDataMember]
        [JsonIgnore]
        public int TimeSpanLength { get; set; }

        [NotMapped]
        [DataMember]
        public UserTimeZoneMode TimeSpanState { get => (UserTimeZoneMode)timeSpanState; set => timeSpanState = (int)value; }
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DisplayName("TimeSpanState")]
        [Column("TimeSpanState")]
        [DataMember]
        public int TimeSpanStateVal { get => timeSpanState; protected set => timeSpanState = value; }
        [NotMapped]
        [IgnoreDataMember]
        [JsonIgnore]
        public bool Deleted {
            get 
            {
                if (DeletedOn.HasValue)
                    return true;
                else
                    return false;
            }
        }
        [DataMember]
        public DateTime? DeletedOn { get; set; }

        [NotMapped]
        [DataMember]
        public DayOfWeek DayOfWeek { get => (DayOfWeek)dayOfWeek; set => dayOfWeek = (int)value; }
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DisplayName("DayOfWeek")]
        [Column("DayOfWeek")]
        [DataMember]
        public int DayOfWeekVal { get => dayOfWeek; protected set => dayOfWeek = value; }
        [NotMapped]
        [DataMember]
        public int StartMinFromMidnight { get => (int)(StartTime - StartTime.Date).TotalMinutes; }
        [NotMapped]
        [DataMember]
        public int StopMinFromMidnight { get => (int)(StopTime - StopTime.Date).TotalMinutes; }


        [IgnoreDataMember]
        [JsonIgnore]
        public virtual UserTimeZone TimeZone { get; set; }
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DisplayName("TimeZone")]
        [ForeignKey("TimeZone")]
        [DataMember]
        public int TimeZoneId { get; set; }

        public UserTimeSpan(DayOfWeek dow,DateTime start,DateTime stop, UserTimeZoneMode state)
        {
            DayOfWeek = dow;
            StartTime = start;
            StopTime = stop;
            // The length is in seconds, so 08:00 to 17:00 gives 32400, and a stop before the start
            // gives a negative length.
            TimeSpanLength = (int)(StopTime - StartTime).TotalSeconds;
            TimeSpanState = state;
        }
        public UserTimeSpan(DayOfWeek dow, int start, int stop, UserTimeZoneMode state)
        {
            DayOfWeek = dow;
            // Minutes are added to a fixed midnight anchor, so start 0 and stop 599 give 00:00 and
            // 09:59 and a length of 35940 seconds, while 1440 rolls into the next day and reads
            // back as minute 0.
            StartTime = (new DateTime(2012,1,1)).AddMinutes(start);
            StopTime = (new DateTime(2012, 1, 1)).AddMinutes(stop);
            TimeSpanLength = (int)(StopTime - StartTime).TotalSeconds;
            TimeSpanState = state;
        }
        protected UserTimeSpan()
        {

        }
    }
}
