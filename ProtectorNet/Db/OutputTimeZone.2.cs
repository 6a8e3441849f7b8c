using Newtonsoft.Json;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.PanelChangeTracker;
using ProtectorNet.StatusManager.Abstract;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ComponentModel;
using ProtectorNet.Lang;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.AspNetCore.Http;
using ProtectorNet.CommonActors;
using CommonValidators;
using ProtectorNet.APIKeyHelpers;
using ProtectorNet.ModelBinder;
using Microsoft.EntityFrameworkCore;

namespace ProtectorNet.Db {
/// <summary>
/// A OutputTimeZone is the object that describes the name and description, and the time zones of an output. The timespan and dow+states are 
/// held in a collection of <see cref="OutputTimeSpan"/>.
/// </summary>
[DataContract]
public class OutputTimeZone: IAmVersioned, ISoftDeletable, IValidatableObject, IActor, IBelongToAPartition, IAffectPanelChanges {

		[IgnoreDataMember]
    [JsonIgnore]
    [NotMapped]
    public PanelChangeTracker.PanelChangeAffectsMethod AffectsChanges => PanelChangeTracker.PanelChangeAffectsMethod.BothPanels;

    /// <summary>
    /// A unique Id for identifying the timezone for the output
    /// </summary>
    [DataMember]
    [Key]
    public int Id { get; set; }

    /// <summary>
    /// A unique, required string to identify the object. On add, it must be unique.
    /// </summary>
    /// <returns>The name (@ref string) of the output</returns>
    [DataMember]
    [Required(ErrorMessageResourceType = typeof(Validation),
    ErrorMessageResourceName = "AttributeRequired")]
    [StringLength(60, MinimumLength = 2, ErrorMessageResourceType = typeof(Validation),
        ErrorMessageResourceName = "AttributeStringLength")]
    [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>','+','=','\\', '/', ';', '"', '~', ',')]
    [SupportsModelBinding]
    [IgnorePanelChange]
    public string Name { get; set; }

    /// <summary>
    /// A string to allow a more detailed description of the output.
    /// </summary>
    /// <returns>The description (@ref string) of the output</returns>
    [DataMember]
    [StringLength(255, ErrorMessageResourceType = typeof(Validation),
        ErrorMessageResourceName = "AttributeStringLength")]
    [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~')]
    [SupportsModelBinding]
    [IgnorePanelChange]
    public string Description { get; set; }


    /// <summary>
    /// This is a row version that EF Core compares on every update. A save throws
    /// DbUpdateConcurrencyException if the row changed after it was read.
    /// </summary>
    [ConcurrencyCheck, Timestamp]
		public byte[] TimeStamp { get; set; }

    /// <summary>
    /// Indicates if this item is marked for deletion.
    /// </summary>
    /// <returns> <see cref="bool"/> </returns>
    [JsonIgnore]
    [IgnoreDataMember]
    [Bindable(false)]
    public bool Deleted {
        get {
            if (DeletedOn.HasValue) return true;
            else return false;
        }
    }

    /// <summary>
    /// Marks if this object is deleted. After, the object should be ignored by the record populator, however
    /// it should still be able to be lazy-restored in the case of re-adding the object.
    /// </summary>
    /// <value>DateTime</value>
    [DataMember]
    [Bindable(false)]
    public DateTime? DeletedOn { get; set; }



    [IgnoreDataMember]
    [JsonIgnore]
    public virtual Partition Partition { get; set; }

    [Required(ErrorMessageResourceType = typeof(Validation),
        ErrorMessageResourceName = "AttributeRequired")]
    [DisplayName("Partition")]
    [ForeignKey("Partition")]
    [DataMember]
    public int PartitionId { get; set; }


    /// <summary>
    /// Both constructors create an empty list, but the setter allows null, and validation skips the
    /// span checks when it is null.
    /// </summary>
    [DataMember]
    public ICollection<OutputTimeSpan> TimeSpans { get; set; }

    /// <summary>
    /// Create a new time zone profile with <paramref name="name"/> and optional description <paramref name="description"/>
    /// </summary>
    /// <param name="name">Time Zone Name</param>
    /// <param name="description">Time Zone Description</param>
    public OutputTimeZone(string name, string? description = null) {
        Name = name;
        Description = description;
        TimeSpans = new List<OutputTimeSpan>();
    }

    /// <summary>
    /// This parameterless constructor still creates TimeSpans, so a zone built this way never
    /// starts with a null collection.
    /// </summary>
    protected OutputTimeZone() {
        TimeSpans = new List<OutputTimeSpan>();
    }

    /// <summary>
    /// Only the time span rules are checked here. Name, description and partition rely on their
    /// attributes.
    /// </summary>
    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext) {
        List<ValidationResult> valResults = new List<ValidationResult>();

        valResults.AddRange(ValidateTimeSpans(validationContext));


        return valResults;
    }


    private IEnumerable<ValidationResult> ValidateTimeSpans(ValidationContext validationContext) {
        // Spans are grouped by day in order Sunday (0) to Saturday (6). A day with no spans has no
        // group, so it is never checked.
        var sortedTimeSpans = TimeSpans?.GroupBy(a => a.DayOfWeek).OrderBy(a => (int)a.Key);

        DayOfWeek currDay = DayOfWeek.Sunday;
        List<ValidationResult> valResults = new List<ValidationResult>();

        // A soft-deleted zone skips all span checks. The null-conditional query above is only
        // enumerated inside this guard.
        if (TimeSpans != null && DeletedOn == null) {
            // for each day of week that has spans...
            foreach (var currDayTSpans in sortedTimeSpans) {
                var orderedByStart = currDayTSpans.OrderBy(a => a.StartTime);

                // These counters are reset for each day, so every day's first span must start at
                // minute 0.
                int prevSpanClosingMin = 0, currSpanStart = 0, currSpanMin = 0;


                // throw a warning if exceeding max transitions per day of span
                if (orderedByStart.Count() > 11) {
                    valResults.Add(new ValidationResult
                        (string.Format(Validation.TimeZoneSpansExceeded,
                            11u, currDayTSpans.Key, orderedByStart.Count())));
                }

                // for each span in that day..
                foreach (OutputTimeSpan spanInDay in orderedByStart) {

                    // if the start time is not the first at the first hour
                    double startMin = (spanInDay.StartTime - spanInDay.StartTime.Date).TotalMinutes;
                    // Stop minutes are inclusive, so each span must start one minute after the
                    // previous stop. A stop at 08:29 (509) requires the next start at 08:30 (510).
                    if (startMin != prevSpanClosingMin) {
                        valResults.Add(new ValidationResult
                            (string.Format(Validation.TimeSpanInvalidStartTime,
                                prevSpanClosingMin, startMin, spanInDay.DayOfWeek)));
                    }

                    // if the end time is not the last at 23:59
                    // if it is the last of the day, switch to move to the next day
                    currSpanMin = (int)(spanInDay.StopTime - spanInDay.StopTime.Date).TotalMinutes;
                    currSpanStart = currSpanMin;
                    // A span that reaches 23:59 (1439) ends the day. Once currDay is Saturday,
                    // such a span stops checking the rest of that day's spans.
                    if (currSpanMin >= 1439) {
                        if ((int)currDay < (int)DayOfWeek.Saturday)
                            currDay = (DayOfWeek)((int)currDay + 1);
                        else break; // eof
                    }
                    // take the ending span, and it's ending minute, and add one.
                    prevSpanClosingMin = currSpanStart + 1;
                }

                // currSpanStart holds the last stop minute of the day, which must reach 23:59.
                if (currSpanStart < 1439) {
                    valResults.Add(new ValidationResult
                        (string.Format(Validation.TimeSpanInvalidStopTime,
                            currSpanStart, currDayTSpans.Key)));
                    currSpanStart = 0;
                }

            }


        }

        // ValidationResult.Success is null, so an error-free result is a one-item list holding
        // null.
        if (valResults.Count == 0)
            valResults.Add(ValidationResult.Success);

        return valResults;
    }


}

public static class OTZExtensions {

    /// <summary>
    /// allows an add of multiple OTSs with AddRange( OutputTimeSpan, OutputTimeSpan, ...)
    /// </summary>
    /// <param name="collection"></param>
    /// <param name="data"></param>
    public static void AddRange(this ICollection<OutputTimeSpan> collection, params OutputTimeSpan[] data) {
        // Items are added in argument order with no duplicate or null check. A null collection
        // throws.
        foreach (var item in data) collection.Add(item);
    }
}
}
