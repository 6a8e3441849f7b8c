/*
 * Defines a named holiday output time zone in a partition, which owns a list of
 * HolidayOutputGroupTimeSpan rows that must together cover the whole day. Validate walks the spans
 * in collection order and requires at most five of them, each starting one minute after the
 * previous one stops, running from minute 0 to at least minute 1439. A soft-deleted zone, or one
 * whose span collection is null, is not checked. HOTZExtensions adds several spans to TimeSpans in
 * one call.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using ProtectorNet.CommonActors;

using CommonValidators;
using ProtectorNet.Lang;
using ProtectorNet.ModelBinder;
using ProtectorNet.PanelChangeTracker;
using Validation = ProtectorNet.Lang.Validation;

namespace ProtectorNet.Db
{
    [DataContract]
    public class HolidayOutputGroupTimeZone : IAmVersioned, ISoftDeletable, IActor, IBelongToAPartition, IAffectPanelChanges
    {
        /// <summary>
        /// Unlike its spans, which report AffectChangesAndMaster, the zone reports
        /// AffectChangesAndSlaves.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        [NotMapped]
        public PanelChangeAffectsMethod AffectsChanges => PanelChangeAffectsMethod.AffectChangesAndSlaves;
        [DataMember]
        [Key]
        public int Id { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [StringLength(60, MinimumLength = 2,
            ErrorMessageResourceName = "AttributeStringLength",
            ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
        [SupportsModelBinding]
        [IgnorePanelChange]
        public string Name { get; set; }


        [DataMember]
        [StringLength(maximumLength: 255, ErrorMessageResourceName = "AttributeStringLength",
            ErrorMessageResourceType = typeof(Validation))]
        [MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~' })]
        [SupportsModelBinding]
        [IgnorePanelChange]
        public string Description { get; set; }

        [DataMember]
        [Range(0, 255, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public int CustomerIdentifier { get; set; }
        /// <summary>
        /// Row version used by EF Core as a concurrency token, so saving over a row changed since
        /// it was read raises a concurrency error instead of overwriting.
        /// </summary>
        [ConcurrencyCheck]
        [Timestamp]
        [IgnorePanelChange]
        public byte[] TimeStamp { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        [Bindable(false)]
        public bool Deleted
        {
            get { return DeletedOn.HasValue; }
        }

        [Bindable(false)]
        [DataMember]
        public DateTime? DeletedOn { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        public virtual Partition Partition { get; set; }
        
        [DisplayName("Partition")]
        [ForeignKey("Partition")]
        [DataMember]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public int PartitionId { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        public virtual ICollection<HolidayIOGroup> AssociatedGroups { get; set; }
        
        [DataMember]
        public ICollection<HolidayOutputGroupTimeSpan> TimeSpans { get; set; }
        
        /// <summary>
        /// Starts with an empty span list so that spans can be added straight away; PartitionId and
        /// CustomerIdentifier stay 0 until set.
        /// </summary>
        public HolidayOutputGroupTimeZone(string name, string description)
        {
            Name = name;
            Description = description;
            TimeSpans = new List<HolidayOutputGroupTimeSpan>();

        }

        protected HolidayOutputGroupTimeZone()
        {
        }

        /// <summary>
        /// Returns every time-span error found, or a single ValidationResult.Success entry when
        /// there are none.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var results = new List<ValidationResult>();
            results.AddRange(ValidateTimeSpans(validationContext));
            return results;
        }

        private IEnumerable<ValidationResult> ValidateTimeSpans(ValidationContext validationContext)
        {
            // Exceeding the limit adds an error, but the loop still runs, so continuity errors are
            // reported alongside it.
            const int maxTimeSpan = 5;
            var results = new List<ValidationResult>();

            if (TimeSpans != null && !DeletedOn.HasValue)
            {
                // entryFrom is the minute the next span must start at, and entryTill is the stop
                // minute of the last span seen. Example: spans 0–479 and 480–1439 pass, while
                // 0–479 followed by 500–1439 reports that 480 was expected and 500 was found.
                int entryFrom = 0;
                int entryTill = 0;

                if (TimeSpans.Count > maxTimeSpan)
                {
                    results.Add(new ValidationResult(string.Format(Lang.Validation.TimeZoneSpansExceeded, maxTimeSpan, TimeSpans.Count)));
                }

                foreach (var ts in TimeSpans)
                {
                    var currentStopMinFromMidnight =
                        (int) (ts.StopTime - ts.StopTime.Date).TotalMinutes; //2012-1-1 is just a dummy date
                    // Left as a double and compared with the int entryFrom, so a start time that
                    // carries seconds never matches.
                    var currentStartMinFromMidnight =
                        (ts.StartTime - ts.StartTime.Date).TotalMinutes; //2012-1-1 is just a dummy date

                    if (currentStartMinFromMidnight != entryFrom)
                        results.Add(new ValidationResult(
                            string.Format(Lang.Validation.TimeSpanInvalidStartTime, entryFrom, currentStartMinFromMidnight)));

                    entryTill = currentStopMinFromMidnight;
                    entryFrom = (entryTill + 1); //next iteration will check if next is correct
                }
                // A last stop before 23:59 leaves the end of the day uncovered; with no spans at
                // all, entryTill stays 0 and this error is raised.
                if (entryTill < 1439)
                {
                    results.Add(new ValidationResult(string.Format(Lang.Validation.TimeSpanInvalidStopTime, entryTill)));
                    entryTill = 0;
                }
            }
            // Success is added only when no error was collected.
            if (results.Count == 0)
                results.Add(ValidationResult.Success);
            return results;
        }
    

    }

    public static class HOTZExtensions
    {
        /// <summary>
        /// Adds the given spans in argument order; for TimeSpans that order matters, because
        /// ValidateTimeSpans checks continuity in collection order.
        /// </summary>
        public static void AddRange(this ICollection<HolidayOutputGroupTimeSpan> collection,
            params HolidayOutputGroupTimeSpan[] data)
        {
            foreach (var item in data)
            {
                collection.Add(item);
            }
        }
    }

}
