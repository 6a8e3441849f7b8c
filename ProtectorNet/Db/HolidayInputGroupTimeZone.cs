/*
 * Defines holiday input time zones, their spans, and the check that a zone's spans cover a whole
 * day. Each span stores start and stop as DateTimes, of which only the time of day matters. Its
 * state is stored as an integer column and also exposed as an InputTimeZoneMode. The zone holds
 * the spans, and ValidateTimeSpans checks them in enumeration order the same way as the floor
 * group zone, but allows up to five. An extension adds several spans in one call.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using CommonValidators;

using ProtectorNet.CommonActors;
using ProtectorNet.Lang;
using System.Runtime.Serialization;

using Newtonsoft.Json;
using ProtectorNet;
using ProtectorNet.ModelBinder;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.PanelChangeTracker;

namespace ProtectorNet.Db
{
   [DataContract]
   public class HolidayInputGroupTimeSpan : ISoftDeletable, IAffectPanelChanges
   {
      /// <summary>
      /// Backing field shared by TimeSpanState and TimeSpanStateVal, so setting either changes
      /// both, and whichever is assigned last wins.
      /// </summary>
      int timeSpanState;

      [IgnoreDataMember, JsonIgnore, NotMapped]
      public PanelChangeAffectsMethod AffectsChanges => PanelChangeAffectsMethod.HolidayIOGroupAssignment;

      [Key]
      [DataMember]
      public int Id { get; set; }
      /// <summary>
      /// Start and stop are kept out of serialized output; the minute counts below are serialized
      /// in their place.
      /// </summary>
      [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
      [IgnoreDataMember, JsonIgnore]
      public DateTime StartTime { get; set; }

      [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
      [IgnoreDataMember, JsonIgnore]
      public DateTime StopTime { get; set; }

      [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
      [IgnoreDataMember, JsonIgnore]
      public int TimeSpanLength { get; set; }

      /// <summary>
      /// Enum view of the stored state; it is not mapped, because the column comes from
      /// TimeSpanStateVal.
      /// </summary>
      [NotMapped]
      [DataMember]
      public InputTimeZoneMode TimeSpanState
      {
         get => (InputTimeZoneMode)timeSpanState; set => timeSpanState = (int)value;
      }

      [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
      [DisplayName("TimeSpanState"), Column("TimeSpanState")]
      [DataMember]
      public int TimeSpanStateVal { get => timeSpanState; set => timeSpanState = value; }

      [NotMapped, IgnoreDataMember, JsonIgnore]
      public bool Deleted => DeletedOn.HasValue ? true : false;

      [DataMember]
      public DateTime? DeletedOn { get; set; }

      /// <summary>
      /// Minutes since midnight of the stored time, with the date part ignored: 08:30 gives 510.
      /// </summary>
      [NotMapped]
      [DataMember]
      public int StartMinFromMidnight => (int)(StartTime - StartTime.Date).TotalMinutes;

      [NotMapped]
      [DataMember]
      public int StopMinFromMidnight => (int)(StopTime - StopTime.Date).TotalMinutes;

      [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation)), DisplayName("TimeZone"), ForeignKey("TimeZone")]
      public int TimeZoneId { get; set; }
      public virtual HolidayInputGroupTimeZone TimeZone { get; set; }

      public HolidayInputGroupTimeSpan(DateTime startTime, DateTime stopTime, InputTimeZoneMode state)
      {
         TimeSpanState = state;
         StartTime = startTime;
         StopTime = stopTime;
         TimeSpanState = state;
      }
      /// <summary>
      /// Builds times from minute counts on a fixed day, so 510 becomes 08:30 and 1439 becomes
      /// 23:59. Counts of 1440 or more run into the next day, so the minute properties wrap: 1440
      /// reads back as 0.
      /// </summary>
      public HolidayInputGroupTimeSpan(int startTime, int stopTime, InputTimeZoneMode state)
      {
         TimeSpanState = state;
         StartTime = new DateTime(2012, 1, 1).AddMinutes(startTime);
         StopTime = new DateTime(2012, 1, 1).AddMinutes(stopTime);
         TimeSpanState = state;
      }
      /// <summary>
      /// Leaves the state at 0 and both times at DateTime.MinValue.
      /// </summary>
      public HolidayInputGroupTimeSpan()
      {
      }
   }

   [DataContract]
   public class HolidayInputGroupTimeZone : IAmVersioned, ISoftDeletable, IActor, IBelongToAPartition, IAffectPanelChanges
   {
      [IgnoreDataMember, JsonIgnore, NotMapped]
      public PanelChangeAffectsMethod AffectsChanges => PanelChangeAffectsMethod.HolidayIOGroup;

      [Key]
      [DataMember]
      public int Id { get; set; }

      /// <summary>
      /// Name is 2 to 60 characters without the listed characters; Description below allows 255 and
      /// also permits commas.
      /// </summary>
      [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation)), StringLength(60, MinimumLength = 2, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation)), DataMember]
      [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',')]
      [SupportsModelBinding]
      [IgnorePanelChange]
      public string Name { get; set; }

      [StringLength(255, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation)), DataMember]
      [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~')]
      [SupportsModelBinding]
      [IgnorePanelChange]
      public string Description { get; set; }

      [Range(0, 255, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation)), Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation)), DataMember]
      public int CustomerIdentifier { get; set; }

      [Timestamp, ConcurrencyCheck, IgnorePanelChange]
      public byte[] TimeStamp { get; set; }

      [IgnoreDataMember, JsonIgnore, Bindable(false)]
      public bool Deleted => DeletedOn.HasValue ? true : false;

      [DataMember, Bindable(false)]
      public DateTime? DeletedOn { get; set; }

      [IgnoreDataMember, JsonIgnore]
      public virtual Partition Partition { get; set; }
      [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation)), DisplayName("Partition"), ForeignKey("Partition"), DataMember]
      public int PartitionId { get; set; }

      [IgnoreDataMember, JsonIgnore]
      public virtual ICollection<HolidayIOGroup> AssociatedGroups { get; set; }

      [DataMember]
      public ICollection<HolidayInputGroupTimeSpan> TimeSpans { get; set; }

      /// <summary>
      /// Starts with an empty span list; the protected constructor leaves it null, which makes
      /// ValidateTimeSpans skip the span checks.
      /// </summary>
      public HolidayInputGroupTimeZone(string name, string description)
      {
         Name = name;
         Description = description;

         TimeSpans = new List<HolidayInputGroupTimeSpan>();
      }
      protected HolidayInputGroupTimeZone()
      {
      }

      public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
      {
         List<ValidationResult> output = new List<ValidationResult>();

         output.AddRange(ValidateTimeSpans(validationContext));

         return output;
      }
      /// <summary>
      /// Example: spans 0–479 and 500–1439 give one error. After the first span the expected start
      /// is 480, but 500 is found; the final stop 1439 passes. A null list or a deleted zone skips
      /// all checks.
      /// </summary>
      IEnumerable<ValidationResult> ValidateTimeSpans(ValidationContext validationContext)
      {
         List<ValidationResult> results = new List<ValidationResult>();

         if (TimeSpans != null && DeletedOn == null)
         {
            // A count over five is reported, but every span is still checked below.
            int maxTimeSpans = 5;
            if (TimeSpans.Count > maxTimeSpans)
               results.Add(new ValidationResult(string.Format(Validation.TimeZoneSpansExceeded, maxTimeSpans, TimeSpans.Count)));

            int current = 0;
            int stop = 0;
            foreach (HolidayInputGroupTimeSpan timespan in TimeSpans)
            {
               // Kept as fractional minutes, so a start with seconds never matches the
               // whole-minute expectation.
               double start = (timespan.StartTime - timespan.StartTime.Date).TotalMinutes;

               if (start != current)
                  results.Add(new ValidationResult(string.Format(Validation.TimeSpanInvalidStartTime, current, start)));

               // Truncated to whole minutes; current becomes the minute after this stop, which is
               // the start required of the next span.
               stop = (int)((timespan.StopTime - timespan.StopTime.Date).TotalMinutes);
               current = stop + 1;
            }

            // An empty list leaves stop at 0 and fails here, so a zone needs at least one span
            // ending at 1439 or later.
            if (stop < 1439)
            {
               results.Add(new ValidationResult(string.Format(Validation.TimeSpanInvalidStopTime, stop)));
            }

         }

         // With no errors, the list holds one ValidationResult.Success, which the library defines
         // as null.
         if (results.Count == 0)
            results.Add(ValidationResult.Success);

         return results;
      }
   }

   public static class HITZExtensions
   {
      /// <summary>
      /// Adds the spans in argument order through the collection's own Add.
      /// </summary>
      public static void AddRange(this ICollection<HolidayInputGroupTimeSpan> collection, params HolidayInputGroupTimeSpan[] data)
      {
         foreach (HolidayInputGroupTimeSpan span in data)
            collection.Add(span);
      }
   }
}
