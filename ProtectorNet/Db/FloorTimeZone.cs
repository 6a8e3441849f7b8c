/*
 * Holds a named weekly floor schedule in a partition together with its collection of FloorTimeSpan
 * entries. Validate hands off to ValidateTimeSpans, which groups the spans by day and requires
 * each day's spans to run back to back from minute 0 to minute 1439, with at most 8 per day. Both
 * constructors create an empty span list, so validation and additions never start from a null
 * collection. The zone is soft-deleted through DeletedOn, and a change to it is reported as
 * affecting all floors on the panel.
 */
using ProtectorNet.CommonActors;
using CommonValidators;
using Newtonsoft.Json;
using ProtectorNet.PanelChangeTracker;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Runtime.Serialization;
using ProtectorNet.ModelBinder;

namespace ProtectorNet.Db
{
    [DataContract]
    public class FloorTimeZone : 
        IAmVersioned,
        ISoftDeletable,
        IValidatableObject,
        IActor,
        IBelongToAPartition,
        IAffectPanelChanges
    {
        [IgnoreDataMember]
        [JsonIgnore]
        [NotMapped]
        public PanelChangeAffectsMethod AffectsChanges => PanelChangeAffectsMethod.AllFloorsOnPanel;

        [Key]
        [DataMember]
        public int Id { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired" , ErrorMessageResourceType = typeof(Lang.Validation))]
        [StringLength(60, MinimumLength = 2, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Lang.Validation))]
        [DataMember]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',')]
        [FieldDescription(typeof(Lang.InputInfo), "FloorTimeZone_Name_Description")]
        [PlaceHolder(typeof(Lang.InputInfo), "FloorTimeZone_Name_PlaceHolder")]
        [Display(Name = "FloorTimeZone_Name_Label", ResourceType = typeof(Lang.InputInfo))]
        [SupportsModelBinding]
        [IgnorePanelChange]
        public String Name { get; set; }


        [DataMember]
        [StringLength(255, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Lang.Validation))]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~')]
        [FieldDescription(typeof(Lang.InputInfo), "FloorTimeZone_Description_Description")]
        [PlaceHolder(typeof(Lang.InputInfo), "FloorTimeZone_Description_PlaceHolder")]
        [Display(Name = "FloorTimeZone_Description_Label", ResourceType = typeof(Lang.InputInfo))]
        [SupportsModelBinding]
        [IgnorePanelChange]
        public String Description { get; set; }

        [ConcurrencyCheck]
        [Timestamp]
        [IgnorePanelChange]
        public byte[] TimeStamp { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        [Bindable(false)]
        public bool Deleted
        {
            get
            {
                return DeletedOn.HasValue ? true : false;
            }
        }

        [DataMember]
        [Bindable(false)]
        public DateTime? DeletedOn { get; set; }

        #region Foreign References
        
        [IgnoreDataMember]
        [JsonIgnore]
        public virtual Partition Partition { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired" , ErrorMessageResourceType = typeof(Lang.Validation))]
        [DisplayName("Partition")]
        [ForeignKey("Partition")]
        [DataMember]
        public int PartitionId { get; set; }

        [DataMember]
        public ICollection<FloorTimeSpan> TimeSpans { get; set; }

        #endregion

        #region Constructor

        public FloorTimeZone(string name, string description = null)
        {
            Name = name;
            Description = description;
            TimeSpans = new List<FloorTimeSpan>();
        }

        protected FloorTimeZone()
        {
            TimeSpans = new List<FloorTimeSpan>();
        }

        #endregion

        #region Validation
        
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var results = new List<ValidationResult>();

            results.AddRange(ValidateTimeSpans(validationContext));
            
            return results;
        }

        /// <summary>
        /// Days are visited Sunday first, and each day's spans in start-time order. A deleted zone
        /// or a null collection skips every check, and a day with no spans forms no group, so it is
        /// not checked.
        /// </summary>
        private IEnumerable<ValidationResult> ValidateTimeSpans(ValidationContext validationContext)
        {
            var g = TimeSpans?.GroupBy(a => a.DayOfWeek).OrderBy(a => (int)a.Key);
            // Counts spans ending at minute 1439 or later across all days, starting from Sunday;
            // it is never reset per day and only decides the early break below.
            var day = DayOfWeek.Sunday;
            var results = new List<ValidationResult>();

            if (TimeSpans != null && !this.DeletedOn.HasValue)
            {
                foreach (var group in g)
                {
                    var data = group.OrderBy(a => a.StartTime);

                    // Each day begins expecting a span that starts at minute 0.
                    var prevStart = 0;
                    var prevStop = 0;

                    // Too many spans is reported, but checking continues; the message gets the
                    // limit, the day and the actual count.
                    if (data.Count() > 8)
                    {
                        results.Add(new ValidationResult(string.Format(Lang.Validation.TimeZoneSpansExceeded, 8, group.Key, data.Count())));
                    }


                    //validate each time span
                    foreach (var c in data)
                    {
                        // A start that is not exactly the previous stop plus one is an error.
                        // Example: 0 to 479 then 480 to 1439 passes, while a second span starting
                        // at 500 reports 480 expected and 500 found. startVal is not truncated, so
                        // a start with seconds gives a fractional minute and never matches.
                        var startVal = (c.StartTime - c.StartTime.Date).TotalMinutes;

                        if (startVal != prevStart)
                        {
                            results.Add(new ValidationResult(string.Format(Lang.Validation.TimeSpanInvalidStartTime, prevStart, startVal, c.DayOfWeek)));
                        }

                        var stopVal = (int)(c.StopTime - c.StopTime.Date).TotalMinutes;

                        prevStop = stopVal;

                        // Once six such spans have moved day to Saturday, the next span ending at
                        // 1439 or later leaves this day's loop, and any later spans of that day go
                        // unchecked.
                        if (stopVal >= 1439)
                        {
                            if ((int)day < 6)
                            {
                                day = day + 1;
                            }
                            else
                            {
                                break;
                            }
                        }

                        prevStart = prevStop + 1;
                    }


                    // The last span of each day must stop at minute 1439 or later.
                    if (prevStop < 1439)
                    {
                        // The message reports the last stop reached and the day, so a day whose
                        // final span ends at 1200 reports 1200.
                        results.Add(new ValidationResult(string.Format(Lang.Validation.TimeSpanInvalidStopTime, prevStop, group.Key)));
                        prevStop = 0;
                    }

                }

            }

            // Callers get a single Success entry rather than an empty list when nothing failed.
            if (results.Count == 0)
            {
                results.Add(ValidationResult.Success);
            }
                
            return results;
        }

        #endregion

    }
}
