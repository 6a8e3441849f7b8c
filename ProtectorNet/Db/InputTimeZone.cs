/*
 * Named weekly input schedule that belongs to a partition and holds a collection of
 * InputTimeSpan entries. A row timestamp gives optimistic concurrency, DeletedOn gives soft
 * deletion, and every change to a zone counts as a panel change. Validation takes each weekday's
 * spans in start order. It checks that they run back to back from minute 0, end late enough in the
 * day, and number no more than 11 per day.
 */
using Newtonsoft.Json;
using ProtectorNet.CommonActors;
using CommonValidators;
using ProtectorNet.Lang;
using ProtectorNet.ModelBinder;
using ProtectorNet.PanelChangeTracker;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Runtime.Serialization;

namespace ProtectorNet.Db;


/// <summary>
/// Represents an input time zone. There can be multiple defined on a single panel with different start and stop dates and times.
/// </summary>
[DataContract]
public class InputTimeZone : IAmVersioned, ISoftDeletable, IValidatableObject, IActor, IBelongToAPartition, IAffectPanelChanges
{
	/// <summary>
	/// Always, so every saved change to a zone is treated as affecting panels.
	/// </summary>
	[IgnoreDataMember]
	[JsonIgnore]
	[NotMapped]
	public PanelChangeAffectsMethod AffectsChanges => PanelChangeAffectsMethod.Always;

	/// <summary>
	/// Gets or sets the time zone id.
	/// </summary>
	/// <value>
	/// The id.
	/// </value>
	[Key]
	[DataMember]
	public int Id { get; set; }



	/// <summary>
	/// Gets or sets the name.
	/// </summary>
	/// <value>
	/// The name.
	/// </value>
	[Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
	[StringLength(60, MinimumLength = 2, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
	[DataMember]
	[MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
	[SupportsModelBinding]
	[IgnorePanelChange]
	public string Name { get; set; }

	/// <summary>
	/// Gets or sets the description.
	/// </summary>
	/// <value>
	/// The description.
	/// </value>
	[DataMember]
	[StringLength(255, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
	[MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~')]
	[SupportsModelBinding]
	[IgnorePanelChange]
	public string Description { get; set; }


	/// <summary>
	/// Gets or sets the time stamp.
	/// </summary>
	/// <value>
	/// The time stamp.
	/// </value>
	[ConcurrencyCheck]
	[Timestamp]
	public byte[] TimeStamp { get; set; }


	/// <summary>
	/// Gets a value indicating whether this <see cref="InputTimeZone"/> is deleted.
	/// </summary>
	/// <value>
	///   <c>true</c> if deleted; otherwise, <c>false</c>.
	/// </value>
	[IgnoreDataMember]
	[JsonIgnore]
	[Bindable(false)]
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
	/// Gets or sets a value of when the time zone has been deleted.
	/// </summary>
	/// <value>
	/// The deleted on date.
	/// </value>
	[DataMember]
	[Bindable(false)]
	public DateTime? DeletedOn { get; set; }


	/// <summary>
	/// Gets or sets the partition.
	/// </summary>
	/// <value>
	/// The partition.
	/// </value>
	[IgnoreDataMember]
	[JsonIgnore]
	public virtual Partition Partition { get; set; }

	/// <summary>
	/// Gets or sets the partition id.
	/// </summary>
	/// <value>
	/// The partition id.
	/// </value>
	[Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
	[DisplayName("Partition")]
	[ForeignKey("Partition")]
	[DataMember]
	public int PartitionId { get; set; }

	/// <summary>
	/// Gets or sets the time spans.
	/// </summary>
	/// <value>
	/// The time spans.
	/// </value>
	[DataMember]
	public ICollection<InputTimeSpan> TimeSpans { get; set; }

	/// <summary>
	/// Initializes a new instance of the <see cref="InputTimeZone"/> class.
	/// </summary>
	/// <param name="name">The name.</param>
	/// <param name="description">The description.</param>
	public InputTimeZone(string name, string description = null)
	{
		Name = name;
		Description = description;
		// Both constructors start with an empty list, so a new zone accepts spans straight away.
		TimeSpans = new List<InputTimeSpan>();
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="InputTimeZone"/> class.
	/// </summary>
	protected InputTimeZone()
	{
		TimeSpans = new List<InputTimeSpan>();
	}

	/// <summary>
	/// Determines whether the specified object is valid.
	/// </summary>
	/// <param name="validationContext">The validation context.</param>
	/// <returns>
	/// A collection that holds failed-validation information.
	/// </returns>
	public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
	{
		var results = new List<ValidationResult>();

		// Instance-level errors come only from the time-span checks.
		results.AddRange(ValidateTimeSpans(validationContext));
		
		return results;
	}

	/// <summary>
	/// Validates the time spans.
	/// </summary>
	/// <param name="validationContext">The validation context.</param>
	private IEnumerable<ValidationResult> ValidateTimeSpans(ValidationContext validationContext)
	{
		// Spans are grouped per weekday and ordered Sunday to Saturday; a day with no spans forms
		// no group and is not checked.
		var grpTS = TimeSpans.GroupBy(a => a.DayOfWeek).OrderBy(a => (int)a.Key);

		var results = new List<ValidationResult>();
		// A deleted zone skips every span check and is reported as valid.
		if (TimeSpans != null && DeletedOn == null)
		{
			foreach (var grp in grpTS)
			{
				// Spans are checked in start-time order, so their order in the collection does not
				// matter.
				var ts = grp.OrderBy(a => a.StartTime);

				int lastStop = 0, lastStart = 0;

				// More than 11 spans on one day adds an error, but that day's spans are still
				// checked.
				if (ts.Count() > 11)
					results.Add(new ValidationResult(string.Format(Validation.TimeZoneSpansExceeded, 11, grp.Key, ts.Count())));

				foreach (var t in ts)
				{

					// The start is kept as a double of minutes, so a start that includes seconds
					// never equals lastStart.
					var sTime = (t.StartTime - t.StartTime.Date).TotalMinutes;

					// Each span must begin where the previous one left off: the first at minute 0,
					// each later one a minute after the prior stop. For example, 0–599 then
					// 600–1439 passes, while 0–599 then 605–1439 adds an error.
					if (sTime != lastStart)
						results.Add(new ValidationResult(string.Format(Validation.TimeSpanInvalidStartTime, lastStart, sTime, t.DayOfWeek)));


					var sEnd = (int)(t.StopTime - t.StopTime.Date).TotalMinutes;
					// lastStop keeps the stop of the latest span for the end-of-day check below.
					lastStop = sEnd;

					// Stops are inclusive whole minutes, so the next span is expected one minute
					// later; a stop of 599 expects a start of 600.
					lastStart = lastStop + 1;

				}

				// The day's last span must stop at minute 1439 or later, otherwise an error is
				// added for that day.
				if (lastStop < 1439)
				{
					results.Add(new ValidationResult(string.Format(Validation.TimeSpanInvalidStopTime, lastStop, grp.Key)));
					lastStop = 0;
				}

			}
		}

		// With no errors, the list holds a single ValidationResult.Success entry instead of being
		// empty.
		if (results.Count == 0)
			results.Add(ValidationResult.Success);

		return results;
	}

}
