/*
 * Defines the holiday schedule entity for floor groups: name, description, customer identifier,
 * partition link, an ordered list of spans, and a check over those spans. Validate hands off to
 * ValidateTimeSpans, which walks TimeSpans in enumeration order and carries forward from each
 * span's stop the minute the next span must start at. It collects one result per broken rule. A
 * small extension adds several spans to the collection in one call.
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
using ProtectorNet.PanelChangeTracker;

namespace ProtectorNet.Db
{
   /// <summary>
   /// Holiday schedule for floor groups. Its spans are checked to start at midnight and follow each
   /// other minute by minute, to number at most four, and to end at minute 1439 or later.
   /// </summary>
   [DataContract]
   public class HolidayFloorGroupTimeZone : IAmVersioned, ISoftDeletable, IActor, IBelongToAPartition, IAffectPanelChanges
   {
      /// <summary>
      /// Reports the HolidayIOGroup category to panel change tracking; it is computed, not stored
      /// or serialized.
      /// </summary>
      [IgnoreDataMember, JsonIgnore, NotMapped]
      public PanelChangeAffectsMethod AffectsChanges => PanelChangeAffectsMethod.HolidayIOGroup;

      [Key]
      [DataMember]
      public int Id { get; set; }

      /// <summary>
      /// Name must be 2 to 60 characters and must not contain the listed characters; unlike
      /// Description, it also refuses a comma.
      /// </summary>
      [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation)), StringLength(60, MinimumLength = 2, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation)), DataMember, MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',')]
      [FieldDescription(typeof(InputInfo), "HolidayFloorGroupTimeZone_Name_Description")]
      [PlaceHolder(typeof(InputInfo), "HolidayFloorGroupTimeZone_Name_PlaceHolder")]
      [Display(Name = "HolidayFloorGroupTimeZone_Name_Label", ResourceType = typeof(InputInfo))]
      [SupportsModelBinding]
      [IgnorePanelChange]
      public string Name { get; set; }

      [DataMember,StringLength(255, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation)), MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~')]
      [FieldDescription(typeof(InputInfo), "HolidayFloorGroupTimeZone_Description_Description")]
      [PlaceHolder(typeof(InputInfo), "HolidayFloorGroupTimeZone_Description_PlaceHolder")]
      [Display(Name = "HolidayFloorGroupTimeZone_Description_Label", ResourceType = typeof(InputInfo))]
      [SupportsModelBinding]
      [IgnorePanelChange]
      public string Description { get; set; }

      [Range(0, 255, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation)), Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation)), DataMember]
      [FieldDescription(typeof(InputInfo), "HolidayFloorGroupTimeZone_CustomerIdentifier_Description")]
      [PlaceHolder(typeof(InputInfo), "HolidayFloorGroupTimeZone_CustomerIdentifier_PlaceHolder")]
      [Display(Name = "HolidayFloorGroupTimeZone_CustomerIdentifier_Label", ResourceType = typeof(InputInfo))]
      public int CustomerIdentifier { get; set; }

      /// <summary>
      /// Row version used by Entity Framework for optimistic concurrency, so saving a stale copy
      /// fails instead of overwriting.
      /// </summary>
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
      public virtual ICollection<HolidayFloorGroup> AssociatedGroups { get; set; }

      /// <summary>
      /// The spans are checked in the order this collection enumerates them, so that order has to
      /// run from midnight onward.
      /// </summary>
      [DataMember]
      public ICollection<HolidayFloorGroupTimeSpan> TimeSpans { get; set; }

      /// <summary>
      /// Starts with an empty span list; the protected constructor leaves TimeSpans null, and
      /// ValidateTimeSpans then skips its span checks.
      /// </summary>
      public HolidayFloorGroupTimeZone(string name, string description)
      {
         Name = name;
         Description = description;

         TimeSpans = new List<HolidayFloorGroupTimeSpan>();
      }
      protected HolidayFloorGroupTimeZone()
      {
      }

      public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
      {
         List<ValidationResult> output = new List<ValidationResult>();

         output.AddRange(ValidateTimeSpans(validationContext));

         return output;
      }
      /// <summary>
      /// Example: spans 0–599 and 600–1439 pass. The first starts at the expected 0 and sets the
      /// next expected start to 600, the second matches, and the final stop 1439 is not below 1439,
      /// so only Success is returned. A null list or a set DeletedOn skips every check.
      /// </summary>
      IEnumerable<ValidationResult> ValidateTimeSpans(ValidationContext validationContext)
      {
         List<ValidationResult> results = new List<ValidationResult>();

         if (TimeSpans != null && DeletedOn == null)
         {
            // An over-long list is reported, but the per-span checks below still run.
            int maxTimeSpans = 4;
            if (TimeSpans.Count > maxTimeSpans)
               results.Add(new ValidationResult(string.Format(Validation.TimeZoneSpansExceeded, maxTimeSpans, TimeSpans.Count)));

            int current = 0;
            int stop = 0;
            foreach (HolidayFloorGroupTimeSpan timespan in TimeSpans)
            {
               // Start is kept as fractional minutes, so a start with seconds, such as 10:00:30
               // giving 600.5, never equals the whole expected minute.
               double start = (timespan.StartTime - timespan.StartTime.Date).TotalMinutes;

               if (start != current)
                  results.Add(new ValidationResult(string.Format(Validation.TimeSpanInvalidStartTime, current, start)));

               // Stop is truncated to whole minutes, and the next span must start one minute
               // later: stop 599 expects start 600.
               stop = (int)((timespan.StopTime - timespan.StopTime.Date).TotalMinutes);
               current = stop + 1;
            }

            // With an empty list the loop never runs and stop stays 0, so an empty schedule is
            // reported here.
            if (stop < 1439)
            {
               results.Add(new ValidationResult(string.Format(Validation.TimeSpanInvalidStopTime, stop)));
            }

         }

         // When nothing failed, the list holds the single ValidationResult.Success entry, which
         // the library defines as null.
         if (results.Count == 0)
            results.Add(ValidationResult.Success);

         return results;
      }      
   }

   public static class HDTZExtensions
   {
      /// <summary>
      /// Adds each given span in argument order, which for a list-backed collection is also the
      /// order ValidateTimeSpans checks them in.
      /// </summary>
      public static void AddRange(this ICollection<HolidayFloorGroupTimeSpan> collection, params HolidayFloorGroupTimeSpan[] data)
      {
         foreach (HolidayFloorGroupTimeSpan span in data)
            collection.Add(span);
      }
   }
}
