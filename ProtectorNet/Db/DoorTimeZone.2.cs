/*
 * Checks that a door time zone's time spans fill each configured day without gaps, and stores the
 * zone's name, description, partition and soft-delete state. Validate hands off to
 * ValidateTimeSpans. That method groups the spans by weekday, sorts each day by start time, and
 * walks the minutes from 0 to 1439, expecting each span to start one minute after the previous one
 * stopped. Deleted zones skip the span checks. Days with no spans form no group, so they are never
 * checked. DTZExtensions lets callers add several spans to the TimeSpans collection in one call.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Runtime.Serialization;
using CommonValidators;

using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Lang;
using ProtectorNet.ModelBinder;
using ProtectorNet.PanelChangeTracker;
using Newtonsoft.Json;

namespace ProtectorNet.Db
{
    [DataContract]
    public class DoorTimeZone : IAmVersioned, ISoftDeletable, IValidatableObject, IActor, IBelongToAPartition, IAffectPanelChanges
    {

        /// <summary>
        /// Marks changes to a zone for controllers and readers only, not the panel itself;
        /// DoorTimeSpan also includes Panel.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        [NotMapped]
        public PanelChangeAffectsMethod AffectsChanges => PanelChangeAffectsMethod.Controllers | PanelChangeAffectsMethod.Readers;


        // Props
        [Key]
        [DataMember]
        public int Id { get; set; }

        /// <summary>
        /// The name must be 2 to 60 characters long. A comma is forbidden here but is allowed in
        /// Description. Because of IgnorePanelChange, renaming a zone does not count as a panel
        /// change.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [StringLength(60, MinimumLength = 2, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',')]
        [FieldDescription(typeof(InputInfo), "DoorTimeZone_Name_Description")]
        [PlaceHolder(typeof(InputInfo), "DoorTimeZone_Name_PlaceHolder")]
        [Display(Name = "DoorTimeZone_Name_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding]
        [IgnorePanelChange]
        public string Name { get; set; }


        [DataMember]
        [StringLength(255, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~')]
        [FieldDescription(typeof(InputInfo), "DoorTimeZone_Description_Description")]
        [PlaceHolder(typeof(InputInfo), "DoorTimeZone_Description_PlaceHolder")]
        [Display(Name = "DoorTimeZone_Description_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding]
        [IgnorePanelChange]
        public string? Description { get; set; }


        /// <summary>
        /// EF Core uses this row version as a concurrency token, so saving a stale copy fails
        /// instead of overwriting newer data.
        /// </summary>
        [ConcurrencyCheck]
        [Timestamp]
        [IgnorePanelChange]
        public byte[] TimeStamp { get; set; }


                /// <summary>
        /// Gets or sets the time of the actor deletion in a nullable DateTime variable.
        /// When null it is not marked as deleted
        /// </summary>
        [DataMember]
        [Bindable(false)]
        public DateTime? DeletedOn { get; set; }

        /// <summary>
        /// A bool value according to if the actor is deleted or not; 
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        [Bindable(false)]
        public bool Deleted {
            get{
                if (DeletedOn == null) return false;
                else return true;
            }
        }

        //--------------------------------------------
        // Foreign keys

        [IgnoreDataMember]
        [JsonIgnore]
        public virtual Partition Partition { get; set; }


        /// <summary>
        /// The partition is stored directly here. DoorTimeSpan.GetPartitionId reads this column
        /// through TimeZoneId.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DisplayName("Partition")]
        [ForeignKey("Partition")]
        [DataMember]
        public int PartitionId { get; set; }


        //--------------------------------------------
        [DataMember]
        public ICollection<DoorTimeSpan> TimeSpans { get; set; }

        // Constructor
        public DoorTimeZone(string name, string? description = null)
        {
            this.Name = name;
            this.Description = description;
            this.TimeSpans = new List<DoorTimeSpan>();
        }

        /// <summary>
        /// Handles the constructor of the class
        /// </summary>
        protected DoorTimeZone()
        {
            // TimeSpans is set to an empty list so that validation and AddRange never meet a null
            // collection on an object built with this constructor.
            this.TimeSpans = new List<DoorTimeSpan>();
        }


        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            List<ValidationResult> errors = new List<ValidationResult>();
            errors.AddRange(ValidateTimeSpans(validationContext));

            return errors;
        }


        private IEnumerable<ValidationResult> ValidateTimeSpans(ValidationContext validationContext)
        {
            IOrderedEnumerable<IGrouping<DayOfWeek, DoorTimeSpan>> grouped = TimeSpans?.GroupBy(a => a.DayOfWeek).OrderBy(a => (int)a.Key);
            // Moves forward one day for each span that reaches the last minute of a day. It is
            // never compared with a group's key; it only ends the inner loop early once it is
            // already Saturday.
            DayOfWeek expectedDayOfWeek = DayOfWeek.Sunday;

            List<ValidationResult> errors = new List<ValidationResult>();
            // grouped is null when TimeSpans is null, so this guard keeps it from being
            // enumerated.
            if (TimeSpans != null && !DeletedOn.HasValue)
            {
                foreach (var g in grouped)
                {
                    IOrderedEnumerable<DoorTimeSpan> ordered = g.OrderBy(a => a.StartTime);

                    int expectedStartMin = 0;

                    int lastNr = 0;
                    // A day with more than 40 spans gets an error, but its spans are still checked
                    // for gaps.
                    if (ordered.Count() > 40) errors.Add(new ValidationResult(string.Format(Validation.TimeZoneSpansExceeded, 40, g.Key, ordered.Count())));

                    foreach (DoorTimeSpan ts in ordered)
                    {
                        // The start is kept as a double, so a start with leftover seconds never
                        // equals the whole-minute expected value and is reported.
                        double currentStartMin = (ts.StartTime - ts.StartTime.Date).TotalMinutes;

                        if (currentStartMin != expectedStartMin)
                            errors.Add(new ValidationResult(string.Format(Validation.TimeSpanInvalidStartTime, expectedStartMin, currentStartMin, ts.DayOfWeek)));

                        int currentStopMin = (int)(ts.StopTime - ts.StopTime.Date).TotalMinutes;

                        lastNr = currentStopMin;

                        // Example: the spans 0–479 and 480–1439 pass. The first starts at 0 as
                        // expected and sets the next expected start to 480; the second matches and
                        // reaches 1439. Any span after one that stops at 1439 is expected to start
                        // at 1440, which cannot occur, so it is reported.
                        if (currentStopMin >= 1439)
                        { //Next row must start on a new day
                            if ((int)expectedDayOfWeek < 6) expectedDayOfWeek = (DayOfWeek)((int)expectedDayOfWeek + 1);
                            else break;
                        }


                        expectedStartMin = lastNr + 1; //lastMinutes == int always bacause minute based precition
                    }
                    
                    // A day whose last sorted span stops before minute 1439 leaves the rest of
                    // that day uncovered and is reported.
                    if (lastNr < 1439) // If last minute is not reached
                    {
                        errors.Add(new ValidationResult(string.Format(Validation.TimeSpanInvalidStopTime, lastNr , g.Key)));
                        lastNr = (int)DayOfWeek.Sunday;
                    }
                }
            }
            // ValidationResult.Success is null, so a valid zone returns a sequence holding one
            // null entry.
            if (errors.Count == 0) errors.Add(ValidationResult.Success);

            return errors;
        }
    }

    public static class DTZExtensions
    {

        /// <summary>
        /// Adds the items in argument order with no duplicate check. An empty call adds nothing.
        /// </summary>
        public static void AddRange(this ICollection<DoorTimeSpan> collection, params DoorTimeSpan[] data)
        {
            foreach (DoorTimeSpan item in data)
            {
                collection.Add(item);
            }
        }
    }
}
