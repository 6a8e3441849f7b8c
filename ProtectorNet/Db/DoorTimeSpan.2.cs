using System;
using System.Linq;
using System.Threading.Tasks;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

using Microsoft.EntityFrameworkCore;
using ProtectorNet.CommonActors;
using ProtectorNet.Lang;
using ProtectorNet.PanelChangeTracker;
using ProtectorNet.Controllers.Gen1.Abstract;
using Newtonsoft.Json;

namespace ProtectorNet.Db
{
    /// <summary>
    /// One time span of one weekday within a DoorTimeZone. Only the time-of-day part of StartTime
    /// and StopTime is read, by the minute properties and by the zone's validation.
    /// </summary>
    [DataContract]
    public class DoorTimeSpan : ISoftDeletable, IAffectPanelChanges, IBelongToAPartitionIndirectly
    {

        /// <summary>
        /// The partition comes from the owning DoorTimeZone. FirstOrDefaultAsync yields 0 when no
        /// zone with TimeZoneId exists.
        /// </summary>
        public async Task<int> GetPartitionId(MainDatabaseContext dbContext)
        {
            return await dbContext.DoorTimeZones.Where(a => a.Id == TimeZoneId).Select(a => a.PartitionId).FirstOrDefaultAsync();
        }

        [IgnoreDataMember]
        [JsonIgnore]
        [NotMapped]
        public PanelChangeAffectsMethod AffectsChanges => PanelChangeAffectsMethod.Panel | PanelChangeAffectsMethod.Controllers | PanelChangeAffectsMethod.Readers;


        // Props

        [Key]
        [DataMember]
        public int Id { get; set; }


        /// <summary>
        /// Required on a non-nullable DateTime or int can never fail, because the value is never
        /// null. Unset values reach the database as their defaults.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [IgnoreDataMember]
        [JsonIgnore]
        public DateTime StartTime { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [IgnoreDataMember]
        [JsonIgnore]
        public DateTime StopTime { get; set; }

        /// <summary>
        /// Length in seconds, set only by the two constructors. Later edits to StartTime or
        /// StopTime leave it unchanged.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [IgnoreDataMember]
        [JsonIgnore]
        public int TimeSpanLength { get; set; }

        

        /// <summary>
        /// Shares its backing field with the mapped TimeSpanStateVal, so setting either one changes
        /// both. The cast is not range-checked.
        /// </summary>
        [NotMapped]
        [DataMember]
        public DoorTimeZoneMode TimeSpanState { get {return (DoorTimeZoneMode)timeSpanState;}  set{ timeSpanState = (int)value; }    }

        int timeSpanState;
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DisplayName("TimeSpanState")]
        [Column("TimeSpanState")]
        [DataMember]
        public int TimeSpanStateVal { get { return timeSpanState; } protected set { timeSpanState = value; }  }


        // Soft disable props
        [NotMapped]
        [IgnoreDataMember]
        [JsonIgnore]
        public bool Deleted
        {
            get
            {
                if (DeletedOn == null) return false;
                else return true;
            }
        }

                /// <summary>
        /// Gets or sets the time of the actor deletion in a nullable DateTime variable.
        /// When null it is not marked as deleted
        /// </summary>
        [DataMember]
        public DateTime? DeletedOn { get; set; }

        //--------------------------------------------
        [NotMapped]
        [DataMember]
        public DayOfWeek DayOfWeek { get { return (DayOfWeek)dayOfWeek; } set { dayOfWeek = (int)value; }    }

        /// <summary>
        /// Backing field for both DayOfWeek and the mapped DayOfWeekVal.
        /// </summary>
        int dayOfWeek;
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DisplayName("DayOfWeek")]
        [Column("DayOfWeek")]
        [DataMember]
        public int DayOfWeekVal { get { return dayOfWeek; } protected set { dayOfWeek = value; }    }

        //--------------------------------------------
        [NotMapped]
        [DataMember]
        public int StartMinFromMidnight
        {
            get
            {
                // Truncated minutes since midnight of StartTime's own date. For example, 06:30:45
                // gives 390.
                return (int)(StartTime - StartTime.Date).TotalMinutes;
            }
        }
        //--------------------------------------------
        [NotMapped]
        [DataMember]
        public int StopMinFromMidnight
        {
            get
            {
                return (int)(StopTime - StopTime.Date).TotalMinutes;
            }
        }

        //--------------------------------------------
        // Foreign keys
        public virtual DoorTimeZone TimeZone { get; set; }


        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DisplayName("TimeZone")]
        [ForeignKey("TimeZone")]
        public int TimeZoneId { get; set; }


        /// <summary>
        /// All fields keep their defaults here, so DayOfWeek reads as Sunday (0) and TimeSpanState
        /// is the enum value 0.
        /// </summary>
        public DoorTimeSpan()
        {
        }

        /// <summary>
        /// Constructs a new DoorTimeSpan
        /// </summary>
        /// <param name="dow">The DayOfWeek this timespan is valid on.</param>
        /// <param name="start">The time of day this timespan starts.</param>
        /// <param name="stop">The time of day this timespan stops.</param>
        /// <param name="state">The state of the spantime. Unlocked (door can be opened at will), Locked (nothing may open the door), Controlled(behaves as normal)</param>

        public DoorTimeSpan(DayOfWeek dow, DateTime start, DateTime stop, DoorTimeZoneMode state)
        {
            this.DayOfWeek = dow;
            this.StartTime = start;
            this.StopTime = stop;
            // Negative when stop precedes start, because nothing here orders the two times.
            this.TimeSpanLength = (int)(StopTime - StartTime).TotalSeconds;
            this.TimeSpanState = state;
        }

        /// <summary>
        /// Constructs a new DoorTimeSpan using ints to represent time from midnight (0) to midnight - 1 minute (1439)
        /// </summary>
        /// <param name="dow">The DayOfWeek this timespan is valid on</param>
        /// <param name="start">The lowest posible minute in a day equals 0 which is the same as midnight and 12:00 AM</param>
        /// <param name="stop">The highest posible minute in a day equals 1439 which is the same as midnight - 1 minute and 11:59 PM</param>
        /// <param name="state">The state of the spantime. Unlocked (door can be opened at will), Locked (nothing may open the door), Controlled(behaves as normal)</param>
        public DoorTimeSpan(DayOfWeek dow, int start, int stop, DoorTimeZoneMode state)
        {
            this.DayOfWeek = dow;
            // Minutes are added to a fixed base date so that only time of day matters. For
            // example, start 0 and stop 1439 give 00:00 and 23:59, a length of 86340 seconds. A
            // value of 1440 rolls into the next date, and StartMinFromMidnight then reads 0.
            this.StartTime = new DateTime(2012,1,1).AddMinutes(start);
            this.StopTime = new DateTime(2012, 1, 1).AddMinutes(stop);
            this.TimeSpanLength = (int)(StopTime - StartTime).TotalSeconds ;
            this.TimeSpanState = state;
        }
    }
}
