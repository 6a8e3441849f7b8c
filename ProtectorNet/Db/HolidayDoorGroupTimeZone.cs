/*
 * Models a holiday door group time zone, stored per partition with soft deletion and a concurrency
 * time-stamp, and checks that its time spans cover a whole day. The name, description and customer
 * fields are checked by attributes, while Validate passes the spans to ValidateTimeSpans. That
 * method walks TimeSpans in order: it allows at most four spans, requires each span to start one
 * minute after the previous stop with the first at midnight, and requires the last stop to be
 * minute 1439 or later. The extension class lets callers add several spans to a TimeSpans
 * collection in one call.
 */
using CommonValidators;
using Newtonsoft.Json;
using ProtectorNet.CommonActors;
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

namespace ProtectorNet.Db
{
    [DataContract]
    public class HolidayDoorGroupTimeZone : IAmVersioned, ISoftDeletable, IActor, IBelongToAPartition, IAffectPanelChanges
    {
        /// <summary>
        /// A constant category reported to the panel change tracker; it is neither stored nor
        /// serialized, so it never varies per instance.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        [NotMapped]
        public PanelChangeAffectsMethod AffectsChanges => PanelChangeAffectsMethod.BothDoorsTimeZones;

        /// <summary>
        /// System's defined identifier
        /// </summary>
        [DataMember]
        [Key]
        public int Id { get; set; }

        /// <summary>
        /// Name of the Holiday Door Group Time Zone.
        /// </summary>
        [DataMember]
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [StringLength(60, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeStringLength", MinimumLength = 2)]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',')]
        [FieldDescription(typeof(InputInfo), "HolidayDoorGroupTimeZone_Name_Description")]
        [PlaceHolder(typeof(InputInfo), "HolidayDoorGroupTimeZone_Name_PlaceHolder")]
        [Display(ResourceType = typeof(InputInfo), Name = "HolidayDoorGroupTimeZone_Name_Label")]
        [SupportsModelBinding]
        [IgnorePanelChange]
        public string Name { get; set; }

        /// <summary>
        /// Arbitrary description of the Holiday Door Group Time Zone.
        /// </summary>
        [DataMember]
        [StringLength(255, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeStringLength")]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~')]
        [FieldDescription(typeof(InputInfo), "HolidayDoorGroupTimeZone_Description_Description")]
        [PlaceHolder(typeof(InputInfo), "HolidayDoorGroupTimeZone_Description_PlaceHolder")]
        [Display(ResourceType = typeof(InputInfo), Name = "HolidayDoorGroupTimeZone_Description_Label")]
        [SupportsModelBinding]
        [IgnorePanelChange]
        public string Description { get; set; }

        /// <summary>
        /// Customer that is assigned to use and maintaining this Holiday Door Group Time Zone. 
        /// </summary>
        [DataMember]
        [Range(0, 255, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRange")]
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [FieldDescription(typeof(InputInfo), "HolidayDoorGroupTimeZone_CustomerIdentifier_Description")]
        [PlaceHolder(typeof(InputInfo), "HolidayDoorGroupTimeZone_CustomerIdentifier_PlaceHolder")]
        [Display(ResourceType = typeof(InputInfo), Name = "HolidayDoorGroupTimeZone_CustomerIdentifier_Label")]
        public int CustomerIdentifier { get; set; }

        /// <summary>
        /// Time-stamp, automatically updated to latest time upon any modification under "this" object instance. 
        /// </summary>
        [ConcurrencyCheck]
        [Timestamp]
        [IgnorePanelChange]
        public byte[] TimeStamp { get; set; }

        /// <summary>
        /// Whether the object is soft-deleted.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        [Bindable(false)]
        public bool Deleted => DeletedOn.HasValue;

        /// <summary>
        /// Date/time stamp of when was this instance flagged as soft-deleted.
        /// </summary>
        [DataMember]
        [Bindable(false)]
        public DateTime? DeletedOn { get; set; }

        /// <summary>
        /// Partition
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        public virtual Partition Partition { get; set; }

        /// <summary>
        /// Foreign key behind Partition; it is serialized even though the navigation itself is kept
        /// out of JSON and data contract output.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DisplayName("Partition")]
        [ForeignKey("Partition")]
        [DataMember]
        public int PartitionId { get; set; }

        /// <summary>
        /// Door groups that reference this time zone; kept out of serialized output.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        public virtual ICollection<HolidayDoorGroup> AssociatedGroups { get; set; }

        /// <summary>
        /// Serialized with the zone; ValidateTimeSpans reads the spans in enumeration order, so
        /// that order must run from the earliest span to the latest.
        /// </summary>
        [DataMember]
        public ICollection<HolidayDoorGroupTimeSpan> TimeSpans { get; set; }

        /// <summary>
        /// Starts TimeSpans as an empty list so spans can be added right away; partition and
        /// customer stay at their defaults until set.
        /// </summary>
        public HolidayDoorGroupTimeZone(string name, string description)
        {
            Name = name;
            Description = description;
            TimeSpans = new List<HolidayDoorGroupTimeSpan>();
        }

        /// <summary>
        /// Leaves TimeSpans null, and ValidateTimeSpans then skips every span check and reports
        /// success.
        /// </summary>
        protected HolidayDoorGroupTimeZone()
        {

        }

        /// <summary>
        /// The span checks are the only source of results, so the list holds either their errors or
        /// a single ValidationResult.Success.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var results = new List<ValidationResult>();
            results.AddRange(ValidateTimeSpans(validationContext));
            return results;
        }

        /// <summary>
        /// Skipped entirely for a soft-deleted zone. Example: spans 00:00–11:59 and 12:00–23:59
        /// pass, since the first start 0 matches lastStop 0, lastStop becomes 720, the second start
        /// 720 matches, and totalStop ends at 1439. Five spans add the limit error, with 4 and 5 in
        /// its message, and the order checks still run.
        /// </summary>
        private IEnumerable<ValidationResult> ValidateTimeSpans(ValidationContext validationContext)
        {
            var results = new List<ValidationResult>();

            if (TimeSpans != null && !DeletedOn.HasValue)
            {
                // check whether total number of defined time spans doesn't exceed the limit.
                if (TimeSpans.Count > 4)
                    results.Add(new ValidationResult(string.Format(Validation.TimeZoneSpansExceeded, 4, TimeSpans.Count)));

                // check whether time spans are defined in the right order and without gaps.
                int lastStop = 0;
                // Keeps the stop minute of the last span seen; an empty list leaves it 0, so an
                // empty list fails the full-day check with 0.
                int totalStop = 0;

                foreach (var ts in TimeSpans)
                {
                    // TotalMinutes is fractional, so a start at 00:00:30 gives 0.5 and fails the
                    // exact match with lastStop.
                    var requiredStart = (ts.StartTime - ts.StartTime.Date).TotalMinutes;
                    if (requiredStart != lastStop)
                        results.Add(new ValidationResult(string.Format(Validation.TimeSpanInvalidStartTime, lastStop, requiredStart)));

                    // The int cast truncates, so seconds in a stop time are dropped: 23:59:45
                    // counts as 1439.
                    int totalMins = (int)(ts.StopTime - ts.StopTime.Date).TotalMinutes;

                    totalStop = totalMins;

                    // Stops are inclusive, so a span stopping at minute 719 requires the next one
                    // to start at 720.
                    lastStop = totalStop + 1;
                }

                // The last stop must be at least minute 1439 (23:59). Otherwise the day is treated
                // as not fully covered.
                if (totalStop < 1439)
                {
                    results.Add(new ValidationResult(string.Format(Validation.TimeSpanInvalidStopTime, totalStop)));
                    totalStop = 0;
                }
            }

            // Adding Success only when nothing failed means callers always get a non-empty list.
            if (results.Count == 0)
                results.Add(ValidationResult.Success);

            return results;
        }
    }

    /// <summary>
    /// ICollection has no AddRange, so this adds each argument in order through Add. A null
    /// collection throws as soon as there is an item to add.
    /// </summary>
    public static class DHTZExtensions
    {
        public static void AddRange(this ICollection<HolidayDoorGroupTimeSpan> collection, params HolidayDoorGroupTimeSpan[] data)
        {
            foreach (var item in data)
                collection.Add(item);
        }
    }
}
