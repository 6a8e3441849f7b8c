/*
 * One span of a weekly output schedule: a weekday, a start and stop time within that day, and the
 * output state for that stretch. Times are stored as full DateTime values, but only the time of
 * day is used. The minutes-from-midnight properties derive that time of day, and the int
 * constructor builds times on a fixed base date. Day and state are stored as int columns and
 * exposed as enums over shared fields. Each span belongs to an OutputTimeZone, which supplies its
 * partition and carries its panel changes.
 */
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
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
using System.Threading.Tasks;

namespace ProtectorNet.Db;


[DataContract]
public class OutputTimeSpan : ISoftDeletable, IAffectPanelChanges, IBelongToAPartitionIndirectly
{
	/// <summary>
	/// Looks up the PartitionId of the owning time zone by TimeZoneId; if no zone matches,
	/// FirstOrDefaultAsync yields 0.
	/// </summary>
	public async Task<int> GetPartitionId(MainDatabaseContext dbContext)
	
	{
		return await dbContext.OutputTimeZones.Where(a => a.Id == TimeZoneId).Select(a => a.PartitionId).FirstOrDefaultAsync();
	}

	/// <summary>
	/// Changes to a span are not treated as panel changes directly; they count through its parent
	/// or sibling entities.
	/// </summary>
	[IgnoreDataMember]
	[JsonIgnore]
	[NotMapped]
	public PanelChangeAffectsMethod AffectsChanges => PanelChangeAffectsMethod.ViaParentOrSibling;

	[Key]
	[DataMember]
	public int Id { get; set; }

	/// <summary>
	/// Gets or sets the start time for the output timespan.
	/// </summary>
	/// <value>
	/// The start time.
	/// </value>
	[IgnoreDataMember]
	[JsonIgnore]
	[Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
	public DateTime StartTime { get; set; }

	/// <summary>
	/// Gets or sets the stop time for the output timespan.
	/// </summary>
	/// <value>
	/// The stop time.
	/// </value>
	[IgnoreDataMember]
	[JsonIgnore]
	[Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
	public DateTime StopTime { get; set; }


	/// <summary>
	/// Gets or sets the length of the timespan in seconds.
	/// </summary>
	/// <value>
	/// The length of the time span.
	/// </value>
	[IgnoreDataMember]
	[JsonIgnore]
	[Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
	public int TimeSpanLength { get; set; }




	/// <summary>
	/// Shared storage for TimeSpanState and TimeSpanStateVal; only the int form is a mapped column.
	/// </summary>
	private int timeSpanState = 0;
	/// <summary>
	/// Gets or sets the state of the time span.
	/// </summary>
	/// <value>
	/// The state.
	/// </value>
	[NotMapped]
	[DataMember]
	public OutputTimeZoneMode TimeSpanState
	{
		get { return (OutputTimeZoneMode)timeSpanState; }
		set
		{
			timeSpanState = (int)value;
		}
	}


	/// <summary>
	/// Gets or sets a value that represents the state of the time span.
	/// </summary>
	/// <value>
	/// The state.
	/// </value>
	[Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
	[DisplayName("TimeSpanState")]
	[Column("TimeSpanState")]
	[DataMember]
	public int TimeSpanStateVal
	{
		get { return timeSpanState; }
		// Protected setter, so outside code changes the state through TimeSpanState.
		protected set { timeSpanState = value;  }
	}

	/// <summary>
	/// Gets a value indicating whether this <see cref="OutputTimeSpan"/> is deleted.
	/// </summary>
	/// <value>
	///   <c>true</c> if deleted; otherwise, <c>false</c>.
	/// </value>
	[NotMapped]
	[IgnoreDataMember]
	[JsonIgnore]
	public bool Deleted
	{
		get
		{
			if (DeletedOn != null)
				return true;

			return false;
		}
	}

	/// <summary>
	/// Gets or sets a value of when the time span has been deleted.
	/// </summary>
	/// <value>
	/// The deleted on date.
	/// </value>
	[DataMember]
	public DateTime? DeletedOn { get; set; }


	/// <summary>
	/// Shared storage for DayOfWeek and DayOfWeekVal, holding System.DayOfWeek values from Sunday =
	/// 0 to Saturday = 6.
	/// </summary>
	private int dayOfWeek = 0;
	[NotMapped]
	[DataMember]
	public DayOfWeek DayOfWeek
	{
		get { return (DayOfWeek)dayOfWeek; }
		set { dayOfWeek = (int)value; }
	}

	[Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
	[DisplayName("DayOfWeek")]
	[Column("DayOfWeek")]
	[DataMember]
	public int DayOfWeekVal
	{
		get { return dayOfWeek; }
		protected set { dayOfWeek = value; }
	}

	[NotMapped]
	[DataMember]
	public int StartMinFromMidnight
	{
		get
		{
			// Subtracting the date leaves the time of day; for example, 01:30:45 gives 90.75
			// minutes, which is truncated to 90.
			return (int)(StartTime - StartTime.Date).TotalMinutes;
		}
	}

	[NotMapped]
	[DataMember]
	public int StopMinFromMidnight
	{
		get
		{
			// A stop at midnight of the following date reads as 0, not 1440.
			return (int)(StopTime - StopTime.Date).TotalMinutes;
		}
	}

	public virtual OutputTimeZone TimeZone { get; set; }

	/// <summary>
	/// Gets or sets the TimeZoneId for the matching timezone.
	/// </summary>
	/// <value>
	/// The TimeZoneId.
	/// </value>
	[Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
	[DisplayName("TimeZone")]
	[ForeignKey("TimeZone")]
	public int TimeZoneId { get; set; }

	/// <summary>
	/// Initializes a new instance of the <see cref="OutputTimeSpan"/> class.
	/// </summary>
	public OutputTimeSpan()
	{
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="OutputTimeSpan"/> class.
	/// </summary>
	/// <param name="dow">The dow.</param>
	/// <param name="start">The start.</param>
	/// <param name="stop">The stop.</param>
	/// <param name="state">The state.</param>
	public OutputTimeSpan(DayOfWeek dow, DateTime start, DateTime stop, OutputTimeZoneMode state) : this()
	{
		DayOfWeek = dow;
		StartTime = start;
		StopTime = stop;
		// Length is in seconds, so 08:00 to 17:00 gives 32400; a stop before the start gives a
		// negative length.
		TimeSpanLength = (int)(StopTime - StartTime).TotalSeconds;
		TimeSpanState = state;
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="OutputTimeSpan"/> class.
	/// </summary>
	/// <param name="dow">The dow.</param>
	/// <param name="start">The start.</param>
	/// <param name="stop">The stop.</param>
	/// <param name="state">The state.</param>
	public OutputTimeSpan(DayOfWeek dow, int start, int stop, OutputTimeZoneMode state) : this()
	{
		DayOfWeek = dow;
		// Minutes are added to a fixed base date so that only the time of day matters; for
		// example, 90 gives 01:30 on that date.
		StartTime = new DateTime(2012, 1, 1).AddMinutes(start);
		// A stop of 1440 or more moves to the next date, so StopMinFromMidnight reports the
		// remainder; 1440 reads as 0.
		StopTime = new DateTime(2012, 1, 1).AddMinutes(stop);
		TimeSpanLength = (int)(StopTime - StartTime).TotalSeconds;
		TimeSpanState = state;
	}
}
