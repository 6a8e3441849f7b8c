using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.PanelChangeTracker;
using ProtectorNet.Utilities;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.ComponentModel;
using ProtectorNet.Lang;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.AspNetCore.Http;
using ProtectorNet.CommonActors;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;

namespace ProtectorNet.Db {
/// <summary>
/// A class containing the start time, stop time, and time span state for a Output Time Span
/// </summary>
[DataContract]
public class OutputTimeSpan: ISoftDeletable, IAffectPanelChanges, IBelongToAPartitionIndirectly {

    // this is to be used with the backing field of time span state
    private int timeSpanState;

    // internal backing store for the day of week: this is because
    // entity framework does not support enums. Kludge.
    private int dayOfWeek;

		/// <summary>
		/// The partition is read from the parent OutputTimeZone through TimeZoneId, since a span
		/// has no partition of its own. If no zone row matches, FirstOrDefaultAsync yields 0 rather
		/// than throwing.
		/// </summary>
		public async Task<int> GetPartitionId(MainDatabaseContext dbContext) {//: store for parent object
      return await dbContext.OutputTimeZones.Where(a => a.Id == TimeZoneId).Select(a => a.PartitionId).FirstOrDefaultAsync();
    }



		[IgnoreDataMember]
    [JsonIgnore]
    [NotMapped]
    public PanelChangeTracker.PanelChangeAffectsMethod AffectsChanges => PanelChangeTracker.PanelChangeAffectsMethod.Both;

    // Primary Key
    [DataMember]
    [Key]
    public int Id { get; set; }

    /// <summary>
    /// The scheduled start time of the output's TimeZoneMode
    /// </summary>
    /// <value></value>
    [IgnoreDataMember]
    [JsonIgnore]
    [Required(ErrorMessageResourceType = typeof(Validation),
        ErrorMessageResourceName = "AttributeRequired")]
    public DateTime StartTime { get; set; }

    /// <summary>
    /// The scheduled stop time of the output's <see cref="OutputTimeZoneMode"/>
    /// </summary>
    [IgnoreDataMember]
    [JsonIgnore]
    [Required(ErrorMessageResourceType = typeof(Validation),
        ErrorMessageResourceName = "AttributeRequired")]
    public DateTime StopTime { get; set; }

    /// <summary>
    /// Length of the time span in seconds
    /// </summary>
    /// <value></value>
    [IgnoreDataMember]
    [JsonIgnore]
    [Required(ErrorMessageResourceType = typeof(Validation),
        ErrorMessageResourceName = "AttributeRequired")]
    public int TimeSpanLength { get; set; }


    /// <summary>
    /// The backing property of <see cref="OutputTimeZoneMode"/> between the start and stop time
    /// </summary>
    [NotMapped]
    [DataMember]
    public OutputTimeZoneMode TimeSpanState {
        // TimeSpanState and TimeSpanStateVal share the timeSpanState field, so setting either one
        // changes the other. Only the int form is mapped, to the "TimeSpanState" column.
        get => (OutputTimeZoneMode)timeSpanState;
        set => timeSpanState = (int)value;
    }

    [Required(ErrorMessageResourceType = typeof(Validation),
        ErrorMessageResourceName = "AttributeRequired")]
    [DisplayName("TimeSpanState")]
    [Column("TimeSpanState")]
		[DataMember]
    public int TimeSpanStateVal {
        get => timeSpanState;
        // The setter is protected, so outside code changes the state through the enum property,
        // while EF Core can still load the column.
        protected set => timeSpanState = value;
    }

    /// <summary>
    /// Indicates if this time span is marked for deletion
    /// </summary>
    [NotMapped]
    [JsonIgnore]
    [IgnoreDataMember]
    public bool Deleted {
        get {
            // Deleted depends only on DeletedOn having a value. Clearing DeletedOn brings the span
            // back.
            if (DeletedOn.HasValue) return true;
            else return false;
        }
    }

    [DataMember]
    public DateTime? DeletedOn { get; set; }



    [NotMapped]
    [DataMember]
    public DayOfWeek DayOfWeek {
        // The int column is cast without a range check, so a stored value outside 0 to 6 comes
        // back as an undefined DayOfWeek.
        get => (DayOfWeek)dayOfWeek;
        set => dayOfWeek = (int)value;
    }

    [Required(ErrorMessageResourceType = typeof(Validation),
        ErrorMessageResourceName = "AttributeRequired")]
    [DisplayName("DayOfWeek")]
    [Column("DayOfWeek")]
		[DataMember]
    public int DayOfWeekVal {
        get => dayOfWeek;
        protected set => dayOfWeek = value;
    }

    /// <summary>
    /// Calculates the start time as the minute of the day that it starts.
    /// </summary>
    [NotMapped]
		[DataMember]
    public int StartMinFromMidnight => (int)(StartTime - StartTime.Date).TotalMinutes;


    /// <summary>
    /// Calculates the stop time as the minute of the day that it stops
    /// </summary>
    [NotMapped]
		[DataMember]
    public int StopMinFromMidnight => (int)(StopTime - StopTime.Date).TotalMinutes;


    // Navigation and foreign keys to OutputTimeZone
    public virtual OutputTimeZone TimeZone { get; set; }

    [Required(ErrorMessageResourceType = typeof(Validation),
        ErrorMessageResourceName = "AttributeRequired")]
    [DisplayName("TimeZone")]
    [ForeignKey("TimeZone")]
    public int TimeZoneId { get; set; }


    /// <summary>
    /// Every value stays at its default: StartTime and StopTime are DateTime.MinValue,
    /// TimeSpanLength is 0 and DayOfWeek is Sunday.
    /// </summary>
    public OutputTimeSpan() { }

    /// <summary>
    /// Time span constructor including <see cref="System.DayOfWeek"/> <paramref name="dow"/>, <paramref name="start"/> DateTime and <paramref name="stop"/> DateTime and the <paramref name="state"/> of <see cref="OutputTimeZoneMode"/>
    /// </summary>
    /// <param name="dow">The DayOfWeek the span occurs on</param>
    /// <param name="start">The start time</param>
    /// <param name="stop">The stop time</param>
    /// <param name="state">The time zone mode between the times</param>
    public OutputTimeSpan(DayOfWeek dow, DateTime start, DateTime stop,
        OutputTimeZoneMode state) {
        DayOfWeek = dow;
        StartTime = start;
        StopTime = stop;
        // The length is whole seconds, with fractions cut off, and it is negative when stop is
        // before start. For example, 08:00 to 17:30 gives 34200.
        TimeSpanLength = (int)(StopTime - StartTime).TotalSeconds;
        TimeSpanState = state;
    }
    public OutputTimeSpan(DayOfWeek dow, int start, int stop, OutputTimeZoneMode state) {
        DayOfWeek = dow;
        // Minutes are added to a fixed date, and only the time of day is read back. Start 480 is
        // 08:00, and with stop 1439 (23:59) the length is 57540 seconds. A stop of 1440 rolls over
        // to 00:00 the next day, so StopMinFromMidnight reads 0.
        StartTime = new DateTime(2012, 1, 1).AddMinutes(start);
        StopTime = new DateTime(2012, 1, 1).AddMinutes(stop);
        TimeSpanLength = (int)(StopTime - StartTime).TotalSeconds;
        TimeSpanState = state;
    }
}
}
