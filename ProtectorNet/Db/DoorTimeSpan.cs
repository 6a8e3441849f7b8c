/*
 * Models one interval of a door schedule on a single weekday, owned by a DoorTimeZone through
 * TimeZoneId. Only the time of day in StartTime and StopTime matters: the minute properties strip
 * the date, and the int constructor places times on a fixed base day. The enum-typed DayOfWeek and
 * TimeSpanState are unmapped views over private int fields that are stored through the *Val
 * properties. The span stores no partition of its own, so GetPartitionId reads it from the owning
 * zone with a query.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Lang;
using ProtectorNet.PanelChangeTracker;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;

namespace ProtectorNet.Db
{
    [DataContract]
    public class DoorTimeSpan : ISoftDeletable, IAffectPanelChanges, IBelongToAPartitionIndirectly
    {
        /// <summary>
        /// Queries the zone whose Id equals this span's TimeZoneId and projects only its
        /// PartitionId. When no zone matches, FirstOrDefaultAsync yields 0 rather than throwing.
        /// </summary>
        public async Task<int> GetPartitionId(MainDatabaseContext dbContext)
        {
            return await dbContext.DoorTimeZones.Where(a => a.Id == this.TimeZoneId).Select(a => a.PartitionId).FirstOrDefaultAsync();
        }

        [IgnoreDataMember]
        [JsonIgnore]
        [NotMapped]
        public PanelChangeAffectsMethod AffectsChanges => PanelChangeAffectsMethod.All;

        [DataMember]
        [System.ComponentModel.DataAnnotations.Key]
        public int Id { get; set; }

        /// <summary>
        /// Only the time-of-day part of this value is read, both here and by the zone's validation.
        /// Both times are left out of serialized output, which carries the minute properties
        /// instead.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [IgnoreDataMember]
        [JsonIgnore]
        public DateTime StartTime { get; set; }

        [System.ComponentModel.DataAnnotations.Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [IgnoreDataMember]
        [JsonIgnore]
        public DateTime StopTime { get; set; }

        /// <summary>
        /// Length in seconds, filled in only by the two constructors from StopTime minus StartTime.
        /// Assigning StartTime or StopTime later does not update it.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [IgnoreDataMember]
        [JsonIgnore]
        public int TimeSpanLength { get; set; }

        int timeSpanState;

        [NotMapped]
        [DataMember]
        public DoorTimeZoneMode TimeSpanState
        {
            get
            {
                return (DoorTimeZoneMode)timeSpanState;
            }
            set
            {
                timeSpanState = (int)value;
            }
        }

        /// <summary>
        /// Reads and writes the same timeSpanState field as the enum property above, so the two
        /// always agree. The enum property is NotMapped, so this int in the TimeSpanState column is
        /// what Entity Framework stores.
        /// </summary>
        [DataMember]
        [DisplayName("TimeSpanState")]
        [Column("TimeSpanState")]
        [System.ComponentModel.DataAnnotations.Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        public int TimeSpanStateVal { get { return timeSpanState; } protected set { timeSpanState = value; } }

        /// <summary>
        /// Return true if entity is marked as Deleted in DB
        /// </summary>
        [NotMapped]
        [IgnoreDataMember]
        [JsonIgnore]
        public bool Deleted
        {
            get
            {
                if (this.DeletedOn == null)
                    return false;
                else
                    return true;
            }
        }

        [DataMember]
        public DateTime? DeletedOn { get; set; }

        /// <summary>
        /// Same pattern as timeSpanState: DayOfWeek exposes the enum and DayOfWeekVal stores the
        /// int, from Sunday as 0 to Saturday as 6.
        /// </summary>
        int dayOfWeek;
        [NotMapped]
        [DataMember]
        public DayOfWeek DayOfWeek
        {
            get
            {
                return (DayOfWeek)dayOfWeek;
            }
            set
            {
                dayOfWeek = (int)value;
            }
        }

        [DataMember]
        [DisplayName("DayOfWeek")]
        [Column("DayOfWeek")]
        [System.ComponentModel.DataAnnotations.Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        public int DayOfWeekVal { get { return dayOfWeek; } protected set { dayOfWeek = value; } }

        [NotMapped]
        [DataMember]
        public int StartMinFromMidnight
        {
            // Subtracting the date leaves the time of day, and the cast truncates, so 08:00:30
            // gives 480.
            get { return (int)(this.StartTime - this.StartTime.Date).TotalMinutes; }
        }

        [NotMapped]
        [DataMember]
        public int StopMinFromMidnight
        {
            get { return (int)(this.StopTime - this.StopTime.Date).TotalMinutes; }
        }

        public virtual DoorTimeZone TimeZone { get; set; }

        [System.ComponentModel.DataAnnotations.Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DisplayName("TimeZone")]
        [ForeignKey("TimeZone")]
        public int TimeZoneId { get; set; }

        public DoorTimeSpan() { }

        /// <summary>
        /// Takes start and stop as given, including their dates. TimeSpanLength comes from the full
        /// difference, so a stop earlier than start yields a negative length.
        /// </summary>
        public DoorTimeSpan(DayOfWeek dow, DateTime start, DateTime stop, DoorTimeZoneMode state)
        {
            this.DayOfWeek = dow;
            this.StartTime = start;
            this.StopTime = stop;
            this.TimeSpanLength = (int)(stop - start).TotalSeconds;
            this.TimeSpanState = state;
        }

        public DoorTimeSpan(DayOfWeek dow, int start, int stop, DoorTimeZoneMode state)
        {
            this.DayOfWeek = dow;
            // Minute offsets are added to a fixed base day. For example, start 480 and stop 1019
            // give 08:00 and 16:59 and a TimeSpanLength of 539 × 60 = 32340 seconds.
            this.StartTime = new DateTime(2012, 01, 01).AddMinutes(start);
            this.StopTime = new DateTime(2012, 01, 01).AddMinutes(stop);
            this.TimeSpanLength = (int)(StopTime - StartTime).TotalSeconds;
            this.TimeSpanState = state;
        }
    }
}
