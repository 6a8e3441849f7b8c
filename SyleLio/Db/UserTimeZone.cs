/*
 * Describes a named user time zone in a partition that holds weekly time spans and is checked
 * through IValidatableObject. Validate collects the results of ValidateTimeSpans, which checks
 * each weekday's spans for their count and for a gap-free chain. Soft deletion sets DeletedOn and
 * Activate reverses it, and the TimeStamp row version lets EF Core reject an update when the row
 * changed after it was read. Both constructors start with an empty span list.
 */
using System;
using System.Collections.Generic;
using ProtectorNet.CommonActors;
using ProtectorNet.PanelChangeTracker;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;
using System.Runtime.Serialization;
using System.Linq;
using ProtectorNet.Lang;
using CommonValidators;
using ProtectorNet.ModelBinder;

namespace ProtectorNet.Db
{
    [DataContract]
    public class UserTimeZone : 
        IAmVersioned, ISoftDeletable, IValidatableObject,IActor, IBelongToAPartition,IAffectPanelChanges
    {

        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            List<ValidationResult> retResult = new List<ValidationResult>();
            retResult.AddRange(ValidateTimeSpans(validationContext));
            return retResult;
        }

        /// <summary>
        /// Restores a deleted zone under a new name and description, keeps its spans and partition,
        /// and returns the same instance so calls can chain, while an active zone throws
        /// InvalidOperationException.
        /// </summary>
        public UserTimeZone Activate(string name,string description)
        {
            if (!DeletedOn.HasValue)
                throw new InvalidOperationException("User Time Zone Already Active");

            Name = name;
            Description = description;
            DeletedOn = null;
            return this;
        }

        /// <summary>
        /// Spans are grouped by weekday and sorted by start, and they must chain without gaps. The
        /// first starts at minute 0, each next one starts one minute after the previous stop, and
        /// the last stops at minute 1439 or later. For example, 0–599 then 600–1439 passes, but
        /// 0–599 then 601–1439 reports a bad start. The check is skipped when TimeSpans is null or
        /// the zone is deleted.
        /// </summary>
        IEnumerable<ValidationResult> ValidateTimeSpans(ValidationContext validationContext)
        {
            // Weekdays with no spans form no group and are never checked, so a zone whose spans
            // cover only Monday passes for the other six days.
            IEnumerable<IGrouping<DayOfWeek, UserTimeSpan>> spansPerDay = TimeSpans?.GroupBy(a => a.DayOfWeek);
            List<ValidationResult> retVal = new List<ValidationResult>();
            if(TimeSpans !=null && !DeletedOn.HasValue)
                foreach (var g in spansPerDay)
                {
                    IOrderedEnumerable<UserTimeSpan> spans = g.OrderBy(a => a.StartTime);
                    // sum holds the minute at which the next span must start and next holds the
                    // last stop minute, and both reset for each weekday.
                    int sum=0;
                    int next=0;
                    // Having more than eight spans adds an error, but the chain check below still
                    // runs for that day.
                    if (spans.Count() > 8)
                        retVal.Add(new ValidationResult(string.Format(Validation.TimeZoneSpansExceeded, 8, g.Key, spans.Count())));
                    foreach (var span in spans)
                    {
                        // The start keeps any seconds as a fraction, so only a start on an exact
                        // minute can equal the integer expected value.
                        double val = (double)(span.StartTime - span.StartTime.Date).TotalMinutes;
                        if (val != sum)
                            retVal.Add(new ValidationResult(string.Format(Validation.TimeSpanInvalidStartTime, sum, val, span.DayOfWeek)));


                        // The stop is truncated to whole minutes before it sets the next expected
                        // start, so a stop at 09:59:30 counts as 599 and the next span must start
                        // at 600.
                        int val2 = (int)(span.StopTime - span.StopTime.Date).TotalMinutes;
                        next = val2;
                        sum = next + 1;
                    }
                    // Checked after the last span, so a day whose final stop is at 1438 or earlier
                    // gets one error naming that stop.
                    if (next < 1439)
                    {
                        retVal.Add(new ValidationResult(string.Format(Validation.TimeSpanInvalidStopTime, next, g.Key)));
                        next = 0;
                    }
                }
            // ValidationResult.Success is null in the framework, so a passing zone returns a list
            // holding a single null entry rather than an empty list.
            if (retVal.Count == 0)
                retVal.Add(ValidationResult.Success);
            return retVal;
        }

        [IgnoreDataMember]
        [JsonIgnore]
        [NotMapped]
        public PanelChangeAffectsMethod AffectsChanges => PanelChangeAffectsMethod.Panel;

        [Key]
        [DataMember]
        public int Id { get; set; }
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [StringLength(60, MinimumLength = 2, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeStringLength")]
        [DataMember]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',')]
        [FieldDescription(typeof(InputInfo), "UserTimeZone_Name_Description")]
        [PlaceHolder(typeof(InputInfo), "UserTimeZone_Name_PlaceHolder")]
        [Display(ResourceType =typeof(InputInfo),Name = "UserTimeZone_Name_Label")]
        [SupportsModelBinding]
        [IgnorePanelChange]
        public string Name { get; set; }
        [DataMember]
        [StringLength(255, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeStringLength")]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~')]
        [FieldDescription(typeof(InputInfo), "UserTimeZone_Description_Description")]
        [PlaceHolder(typeof(InputInfo), "UserTimeZone_Description_PlaceHolder")]
        [Display(ResourceType = typeof(InputInfo), Name = "UserTimeZone_Description_Label")]
        [SupportsModelBinding]
        [IgnorePanelChange]
        public string Description { get; set; }
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [Range(0, 255, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRange")]
        [DataMember]
        [FieldDescription(typeof(InputInfo), "UserTimeZone_CustomerIdentifier_Description")]
        [PlaceHolder(typeof(InputInfo), "UserTimeZone_CustomerIdentifier_PlaceHolder")]
        [Display(ResourceType = typeof(InputInfo), Name = "UserTimeZone_CustomerIdentifier_Label")]
        public int CustomerIdentifier { get; set; }
        [IgnoreDataMember]
        [JsonIgnore]
        [Bindable(false)]
        public bool Deleted 
        {
            get
            {
                if (DeletedOn.HasValue)
                    return true;
                else
                    return false;
            }
        }
        [DataMember]
        [Bindable(false)]
        public DateTime? DeletedOn { get; set; }
        /// <summary>
        /// EF Core fills this row version and compares it on update, and a mismatch throws a
        /// concurrency exception instead of overwriting the row.
        /// </summary>
        [Timestamp]
        [ConcurrencyCheck]
        [IgnorePanelChange]
        public byte[] TimeStamp { get; set; }


        [IgnoreDataMember]
        [JsonIgnore]
        public virtual Partition Partition { get; set; }
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DisplayName("Partition")]
        [ForeignKey("Partition")]
        [DataMember]
        public int PartitionId { get; set; }
        /// <summary>
        /// Validate skips the span check entirely when this is set to null.
        /// </summary>
        [DataMember]
        public ICollection<UserTimeSpan> TimeSpans { get; set; }


        /// <summary>
        /// Leaves PartitionId at 0 and DeletedOn null, so the new zone is active and has no
        /// partition until one is assigned.
        /// </summary>
        public UserTimeZone(string name, string description = null)
        {
            Name = name;
            Description = description;
            TimeSpans = new List<UserTimeSpan>();

        }
        protected UserTimeZone()
        {
            TimeSpans = new List<UserTimeSpan>();
        }


    }
}
