/*
 * Models a holiday user-group time zone stored in the database: a named set of time spans, owned
 * by a partition, that must cover a whole day with no gaps and hold at most four spans. Validate
 * runs the span checks, while attributes bound Name, Description and CustomerIdentifier. Soft
 * deletion is carried by DeletedOn: Deleted is derived from it, Activate clears it, and a deleted
 * zone skips span validation. ReplaceWith swaps the span list in one call, and the order it leaves
 * is the order validation walks.
 */
using Newtonsoft.Json;
using ProtectorNet.CommonActors;
using CommonValidators;
using ProtectorNet.Lang;
using ProtectorNet.ModelBinder;
using ProtectorNet.PanelChangeTracker;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using PlaceHolderAttribute = ProtectorNet.CommonActors.PlaceHolderAttribute;
using JsonIgnoreAttribute = System.Text.Json.Serialization.JsonIgnoreAttribute;

namespace ProtectorNet.Db
{
    /// <summary>
    /// Under the data contract only members marked DataMember are serialized, so TimeStamp and the
    /// navigation properties stay out of that output.
    /// </summary>
    [DataContract]

    public class HolidayUserGroupTimeZone : ISoftDeletable, IAmVersioned, IValidatableObject, IActor, IBelongToAPartition, IAffectPanelChanges
    {
        /// <summary>
        /// Navigation to the groups using this zone; it is left out of data-contract output and,
        /// through the alias above, out of System.Text.Json output.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        public virtual ICollection<HolidayUserGroup> AssociatedGroups { get; set; }


        

        /// <summary>
        /// Activate a TZ
        /// </summary>
        /// <param name="name"></param>
        /// <param name="description"></param>
        /// <returns></returns>
        /// <exception cref="InvalidOperationException"></exception>
        public HolidayUserGroupTimeZone Activate(string name, string description)
        {
            // Only a soft-deleted zone can be activated; calling this on a live zone throws and
            // leaves Name and Description unchanged.
            if (DeletedOn == null)
                throw new InvalidOperationException("Holiday User Group Time Zone Already Active");

            Name = name;
            Description = description;

            // Clearing DeletedOn is what makes Deleted return false again; returning this lets the
            // caller chain further calls.
            DeletedOn = null;
            return this;
        }


        /// <summary>
        /// Defines a statement about how panel changes invoked by this change is impacted.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        [NotMapped]
        public PanelChangeAffectsMethod AffectsChanges => PanelChangeAffectsMethod.UsersAndGlobal;



        /// <summary>
        /// The Database Id
        /// </summary>
        [Key]
        [DataMember]
        public int Id { get; set; }


        /// <summary>
        ///  The name of the time zone
        /// </summary>
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        [StringLength(60, ErrorMessageResourceName = nameof(Validation.AttributeStringLength), ErrorMessageResourceType = typeof(Validation), MinimumLength = 2)]
        [DataMember]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~')]
        [FieldDescription(typeof(InputInfo), nameof(InputInfo.HolidayUserGroupTimeZone_Name_Description))]
        [PlaceHolder(typeof(InputInfo), nameof(InputInfo.HolidayUserGroupTimeZone_Name_PlaceHolder))]
        [Display(ResourceType = typeof(InputInfo), Name = nameof(InputInfo.HolidayUserGroupTimeZone_Name_Label))]
        [SupportsModelBinding]
        [IgnorePanelChange]
        public string Name { get; set; }


        /// <summary>
        ///  The description of the time zone
        /// </summary>
        [DataMember]
        [StringLength(255, ErrorMessageResourceName = nameof(Validation.AttributeStringLength), ErrorMessageResourceType = typeof(Validation))]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~')]
        [FieldDescription(typeof(InputInfo), nameof(InputInfo.HolidayUserGroupTimeZone_Description_Description))]
        [PlaceHolder(typeof(InputInfo), nameof(InputInfo.HolidayUserGroupTimeZone_Description_PlaceHolder))]
        [Display(ResourceType = typeof(InputInfo), Name = nameof(InputInfo.HolidayUserGroupTimeZone_Description_Label))]
        [SupportsModelBinding]
        [IgnorePanelChange]
        public string Description { get; set; }



        /// <summary>
        /// The number of the customer as passed by the user interface
        /// </summary>
        [Range(0, 255, ErrorMessageResourceName = nameof(Validation.AttributeRange), ErrorMessageResourceType = typeof(Validation))]
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [FieldDescription(typeof(InputInfo), nameof(InputInfo.HolidayUserGroupTimeZone_CustomerIdentifier_Description))]
        [PlaceHolder(typeof(InputInfo), nameof(InputInfo.HolidayUserGroupTimeZone_CustomerIdentifier_PlaceHolder))]
        [Display(ResourceType = typeof(InputInfo), Name = nameof(InputInfo.HolidayUserGroupTimeZone_CustomerIdentifier_Label))]
        public int CustomerIdentifier { get; set; }



        /// <summary>
        /// Indicator that we are in a soft_delete mode
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        [Bindable(false)]
        public bool Deleted { get { if (DeletedOn == null) return false; else return true; } }

        /// <summary>
        /// Deletion time
        /// </summary>
        [DataMember]
        [Bindable(false)]
        public DateTime? DeletedOn { get; set; }



        /// <summary>
        /// Concurrency Stamp
        /// </summary>
        [ConcurrencyCheck]
        [Timestamp]
        public byte[] TimeStamp { get; set; }


        /// <summary>
        /// Spans are checked in the order this collection enumerates them, so they must be stored
        /// from midnight onward.
        /// </summary>
        [DataMember]
        public ICollection<HolidayUserGroupTimeSpan> TimeSpans { get; set; }



        /// <summary>
        /// Navigation only; it is kept out of serialized output, while PartitionId carries the
        /// link.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        public virtual Partition Partition { get; set; }



        /// <summary>
        /// Every zone must name its owning partition; this is the foreign key behind the Partition
        /// navigation.
        /// </summary>
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [DisplayName(nameof(Partition))]
        [ForeignKey(nameof(Partition))]
        public int PartitionId { get; set; }

        /// <summary>
        /// Creates a new Holiday User Group Time Zone
        /// </summary>
        public HolidayUserGroupTimeZone(string name, string description = null)
        {
            Name = name;
            Description = description;
            // Starting with an empty list keeps ValidateTimeSpans and ReplaceWith from meeting a
            // null collection.
            TimeSpans = new List<HolidayUserGroupTimeSpan>();
        }



        /// <summary>
        /// Leaves Name null, which the Required rule on Name reports, but still creates the empty
        /// span list.
        /// </summary>
        protected HolidayUserGroupTimeZone()
        {
            TimeSpans = new List<HolidayUserGroupTimeSpan>();
        }



        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            List<ValidationResult> results = new List<ValidationResult>();
            // The span checks are the only custom rules here; the attribute rules are not repeated
            // in this method.
            results.AddRange(ValidateTimeSpans(validationContext));

            return results;
        }

        private IEnumerable<ValidationResult> ValidateTimeSpans(ValidationContext validationContext)
        {
            List<ValidationResult> results = new List<ValidationResult>();

            // No checks run for a null or empty span list or for a soft-deleted zone.
            if (TimeSpans != null && DeletedOn == null && TimeSpans.Count > 0)
            {
                // Going over four spans adds one error, but the coverage checks still run, so
                // several errors can come back together.
                if (TimeSpans.Count > 4)
                    results.Add(new ValidationResult(string.Format(Validation.TimeZoneSpansExceeded, 4, TimeSpans.Count)));

                // previousEnd holds the minute at which the next span must start, beginning at
                // midnight (0).
                int previousEnd = 0;
                int lastEnd = 0;
                foreach (HolidayUserGroupTimeSpan span in TimeSpans)
                {
                    // Minutes since midnight of the start; seconds make it fractional, so it
                    // matches only when the start falls on a whole minute.
                    double startMinutes = (span.StartTime - span.StartTime.Date).TotalMinutes;
                    if (startMinutes != previousEnd)
                        results.Add(new ValidationResult(string.Format(Validation.TimeSpanInvalidStartTime, previousEnd, startMinutes)));

                    // The cast drops seconds, and the next span must start one minute after this
                    // stop: a span stopping at 08:59 gives 539, so the next must start at 540.
                    int endMinutes = (int)(span.StopTime - span.StopTime.Date).TotalMinutes;
                    lastEnd = endMinutes;
                    previousEnd = lastEnd + 1;
                }

                // 1439 is 23:59, so the last span must stop at the final minute of the day; a last
                // stop of 17:00 gives 1020 and adds an error.
                if (lastEnd < 1439)
                {
                    results.Add(new ValidationResult(string.Format(Validation.TimeSpanInvalidStopTime, lastEnd)));
                }
            }

            // With no errors the list holds a single ValidationResult.Success, so the caller
            // always gets at least one entry.
            if (results.Count == 0)
                results.Add(ValidationResult.Success);

            return results;
        }

    }

    public static class HUGTZExtensions
    {
        /// <summary>
        /// Clears first, then adds in argument order, which becomes the order ValidateTimeSpans
        /// checks; with no arguments the collection is left empty.
        /// </summary>
        public static void ReplaceWith(this ICollection<HolidayUserGroupTimeSpan> collection, params HolidayUserGroupTimeSpan[] data)
        {
            collection.Clear();
            foreach (HolidayUserGroupTimeSpan span in data)
                collection.Add(span);
        }
    }
}
