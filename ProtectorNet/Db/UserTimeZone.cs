/*
 * Defines a named, soft-deletable weekly schedule in a partition whose time spans must cover each
 * day without gaps. Validate hands the spans to ValidateTimeSpans, which groups them by weekday,
 * sorts each group by start time and walks it, tracking the minute the next span must start at.
 * Activate only works on a soft-deleted instance and revives it by clearing DeletedOn. Both
 * constructors start TimeSpans as an empty list, which the AddRange extension appends to.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using Newtonsoft.Json;
using ProtectorNet.CommonActors;
using ProtectorNet.Lang;
using ProtectorNet.PanelChangeTracker;
using System;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{
    [DataContract]
    public class UserTimeZone : IAmVersioned, ISoftDeletable, IValidatableObject, IActor, IBelongToAPartition, IAffectPanelChanges
    {
        /// <summary>
        /// Returns all time-span errors at once; with none, the list holds a single
        /// ValidationResult.Success entry.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var results = new List<ValidationResult>();
            results.AddRange(ValidateTimeSpans(validationContext));
            return results;
        }

        /// <summary>
        /// Revives a soft-deleted schedule under a new name and description and returns the same
        /// instance; on an active one it throws InvalidOperationException.
        /// </summary>
        public UserTimeZone Activate(string name, string description)
        {
            if(!this.DeletedOn.HasValue) throw new InvalidOperationException("User Time Zone Already Active");
            this.Name = name;
            this.Description = description;
            this.DeletedOn = null;
            return this;
        }

        /// <summary>
        /// Per weekday: at most 8 spans, the first starting at minute 0, each next one starting the
        /// minute after the previous stop, and the last stopping at minute 1439 or later. Deleted
        /// schedules and a null collection skip every check. Example: 00:00–11:59 then 12:00–23:59
        /// gives start 0, stop 719, expected 720, start 720, stop 1439, so no error; starting the
        /// second at 12:30 reports 720 expected against 750.
        /// </summary>
        private IEnumerable<ValidationResult> ValidateTimeSpans(ValidationContext validationContext)
        {
            var collFail = this.TimeSpans?.GroupBy(a => a.DayOfWeek);
            var startOfWeek = DayOfWeek.Sunday;
            var results = new List<ValidationResult>();
            if (this.TimeSpans != null && !this.DeletedOn.HasValue)
            {
                foreach (var daySpans in collFail)
                {
                    var daySpansSorted = daySpans.OrderBy(a => a.StartTime);
                    // fmm is the minute the next span must start at and lmm the last stop minute
                    // seen; both restart at 0 for each weekday.
                    var fmm = 0; var lmm = 0;
                    // Too many spans adds an error, but the spans are still checked for gaps
                    // below.
                    if (daySpansSorted.Count() > 8u)
                        results.Add(new ValidationResult(string.Format(Validation.TimeZoneSpansExceeded,
                                    8u, daySpans.Key, daySpansSorted.Count())));
                    foreach (var timeSpan in daySpansSorted)
                    {
                        // Subtracting the date leaves minutes into the day; seconds make this
                        // fractional, so it can never equal the whole expected minute.
                        var startMinute = (timeSpan.StartTime - timeSpan.StartTime.Date).TotalMinutes;
                        if(startMinute != fmm) results.Add(new ValidationResult(string.Format(Validation.TimeSpanInvalidStartTime, 
                                                        fmm, startMinute, timeSpan.DayOfWeek)));
                        var lastMinute = (int)(timeSpan.StopTime - timeSpan.StopTime.Date).TotalMinutes;
                        lmm = lastMinute;
                        // startOfWeek is shared by all weekday groups, so it counts spans reaching
                        // minute 1439 across the week; once it is Saturday, the next such span
                        // ends its day's walk.
                        if (lastMinute >= 1439)
                        {
                            if(startOfWeek < DayOfWeek.Saturday)
                                startOfWeek++;
                            else
                            {
                                break;
                            }
                        }
                        // A span covers its stop minute, so stop 479 expects the next start at
                        // 480.
                        fmm = (lmm + 1);
                    }
                    // A last stop before minute 1439 leaves the day partly uncovered, and the last
                    // stop minute reached is reported.
                    if (lmm < 1439)
                    {
                        results.Add(new ValidationResult(string.Format(Validation.TimeSpanInvalidStopTime, lmm, daySpans.Key)));
                        lmm = 0;
                    }
                }
            }
            if(results.Count == 0) results.Add(ValidationResult.Success);
            return results;
        }

        /// <summary>
        /// Always Basic; excluded from the database, JSON and data contract output.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        [NotMapped]
        public PanelChangeAffectsMethod AffectsChanges => PanelChangeAffectsMethod.Basic;

        [Key]
        [DataMember]
        public int Id { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [StringLength(60, MinimumLength = 2, 
            ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof (Validation))]
        [DataMember]
        [CommonValidators.MayNotContainValidator(new[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
        [FieldDescription(typeof(InputInfo), "UserTimeZone_Name_Description")]
        [PlaceHolder(typeof(InputInfo), "UserTimeZone_Name_PlaceHolder")]
        [Display(Name = "UserTimeZone_Name_Label", ResourceType = typeof(InputInfo))]
        [ModelBinder.SupportsModelBindingAttribute()]
        [PanelChangeTracker.IgnorePanelChange]
        public string Name { get; set; }

        [StringLength(255,
            ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [CommonValidators.MayNotContainValidator(new[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~' })]
        [FieldDescription(typeof(InputInfo), "UserTimeZone_Description_Description")]
        [PlaceHolder(typeof(InputInfo), "UserTimeZone_Description_PlaceHolder")]
        [Display(Name = "UserTimeZone_Description_Label", ResourceType = typeof(InputInfo))]
        [ModelBinder.SupportsModelBindingAttribute()]
        [PanelChangeTracker.IgnorePanelChange]
        public string Description { get; set; }

        [Range(0, 255, 
            ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof (Validation))]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof (Validation))]
        [DataMember]
        [FieldDescription(typeof(InputInfo), "UserTimeZone_CustomerIdentifier_Description")]
        [PlaceHolder(typeof(InputInfo), "UserTimeZone_CustomerIdentifier_PlaceHolder")]
        [Display(Name = "UserTimeZone_CustomerIdentifier_Label", ResourceType = typeof(InputInfo))]
        public int CustomerIdentifier { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        [Bindable(false)]
        public bool Deleted
        {
            get
            {
                if(this.DeletedOn.HasValue) return true;
                return false;
            }
        }

        [DataMember]
        [Bindable(false)]
        public DateTime? DeletedOn { get; set; }

        /// <summary>
        /// Row version that EF Core compares on update, so saving over a row changed meanwhile
        /// fails with a concurrency error instead of overwriting it.
        /// </summary>
        [ConcurrencyCheck()]
        [Timestamp()]
        [PanelChangeTracker.IgnorePanelChange]
        public byte[] TimeStamp { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        public virtual Partition Partition { get; set; }

        [Required(
            ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof (Validation)), DisplayName("Partition")]
        [ForeignKey("Partition")]
        [DataMember]
        public int PartitionId { get; set; }

        [Required]
        [DataMember]
        public DateTime LastUpdated { get; set; }

        [DataMember]
        public ICollection<UserTimeSpan> TimeSpans { get; set; }

        public UserTimeZone(string name, string description = null)
        {
            this.Name = name;
            this.Description = description;
            this.TimeSpans = new List<UserTimeSpan>();
        }

        /// <summary>
        /// Parameterless constructor that still creates the span list, so validation and AddRange
        /// have a collection.
        /// </summary>
        protected UserTimeZone()
        {
            this.TimeSpans = new List<UserTimeSpan>();
        }
    }

    public static class UTZExtensions
    {
        /// <summary>
        /// Appends the given spans in order; passing none leaves the collection unchanged.
        /// </summary>
        public static void AddRange(this ICollection<UserTimeSpan> collection, params UserTimeSpan[] data)
        {
            foreach (var timeSpan in data) collection.Add(timeSpan);
        }
    }
}
