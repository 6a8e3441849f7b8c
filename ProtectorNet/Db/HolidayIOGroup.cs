/*
 * Defines two entities. A holiday IO group gathers inputs and relays under a name within a
 * partition. An assignment ties one holiday to one group, with an optional input time zone and an
 * optional output time zone. Assignments have no partition of their own; GetPartitionId looks it
 * up through the assigned group. Each type reports its own panel change category.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Threading.Tasks;
using CommonValidators;
using Microsoft.EntityFrameworkCore;

using ProtectorNet.CommonActors;
using ProtectorNet.Lang;
using System.Runtime.Serialization;

using Newtonsoft.Json;
using ProtectorNet;
using ProtectorNet.ModelBinder;
using ProtectorNet.PanelChangeTracker;

namespace ProtectorNet.Db
{
	[Table("HolidayIOGroups"),DataContract]
	public class HolidayIOGroup : IAmVersioned, ISoftDeletable, IActor, IBelongToAPartition, IAffectPanelChanges
	{
      [IgnoreDataMember, JsonIgnore, NotMapped]
      public PanelChangeAffectsMethod AffectsChanges => PanelChangeAffectsMethod.HolidayIOGroup;

      [Key]
		[DataMember]
		 public int Id { get; set; }

		/// <summary>
		/// Name is 2 to 60 characters without the listed characters; Description below allows up to
		/// 255 and, unlike Name, permits commas.
		/// </summary>
		[Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation)),StringLength(60, MinimumLength = 2, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation)), DataMember, MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',')]
      [FieldDescription(typeof(InputInfo), "HolidayOutputGroup_Name_Description")]
      [PlaceHolder(typeof(InputInfo), "HolidayOutputGroup_Name_PlaceHolder")]
      [Display(Name= "HolidayOutputGroup_Name_Label", ResourceType = typeof(InputInfo))]
      [SupportsModelBinding]
      [IgnorePanelChange]
      public string Name {get;set;}

		[DataMember,StringLength(255, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation)), MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~')]
      [FieldDescription(typeof(InputInfo), "HolidayOutputGroup_Description_Description")]
      [PlaceHolder(typeof(InputInfo), "HolidayOutputGroup_Description_PlaceHolder")]
      [Display(Name= "HolidayOutputGroup_Description_Label", ResourceType = typeof(InputInfo))]
      [SupportsModelBinding]
      [IgnorePanelChange]
      public string Description {get;set;}

      [NotMapped,Bindable(false)]
		 public bool Deleted => DeletedOn.HasValue ? true : false;

		[DataMember,Bindable(false)]
		 public DateTime? DeletedOn {get;set;}

		/// <summary>
		/// Row version checked by Entity Framework on save, so a concurrent edit to the same group
		/// is detected rather than overwritten.
		/// </summary>
		[ConcurrencyCheck,Timestamp]
		 public byte[] TimeStamp { get;set;}

      [IgnoreDataMember, JsonIgnore]
      public virtual Partition Partition { get; set; }
      [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation)), DisplayName("Partition"), ForeignKey("Partition"), DataMember]
      public int PartitionId { get; set; }


      /// <summary>
      /// Both constructors set this to an empty list, so a new group can take assignments without a
      /// null check.
      /// </summary>
      public virtual ICollection<HolidayIOGroupAssignment> HolidayIOGroupAssignments { get; set; }

      /// <summary>
      /// The inputs and outputs in this group (the inverses of their HolidayGroup).
      /// </summary>
      [IgnoreDataMember, JsonIgnore]
      public virtual ICollection<PanelInputConfiguration> Inputs { get; set; }
      /// <summary>
      /// Relays in the group, kept out of serialized output like Inputs.
      /// </summary>
      [IgnoreDataMember, JsonIgnore]
      public virtual ICollection<IORelayConfiguration> Relays { get; set; }

      public HolidayIOGroup(string name, string description = null)
      {
         this.Name = name;
         this.Description = description;
         HolidayIOGroupAssignments = new List<HolidayIOGroupAssignment>();
      }
      /// <summary>
      /// Not mapped to a column but serialized, so it carries whatever value the code building the
      /// group sets; nothing here computes it.
      /// </summary>
      [NotMapped]
      [DataMember]
      public int Members { get; set; }

      public HolidayIOGroup()
      {
         HolidayIOGroupAssignments = new List<HolidayIOGroupAssignment>();
      }
   }


   [DataContract]
   public class HolidayIOGroupAssignment : IAffectPanelChanges, IBelongToAPartitionIndirectly
   {
      public HolidayIOGroupAssignment()
      {
      }
      /// <summary>
      /// Sets only the navigation objects; the id properties below are not assigned here.
      /// </summary>
      public HolidayIOGroupAssignment(Holiday holiday, HolidayInputGroupTimeZone itz, HolidayOutputGroupTimeZone otz, HolidayIOGroup group)
      {
         this.Holiday = holiday;
         this.InputTimeZone = itz;
         this.OutputTimeZone = otz;
         this.DeviceGroup = group;
      }

      [Key]
      [DataMember]
      public int Id { get; set; }

      [IgnoreDataMember, JsonIgnore]
      public HolidayInputGroupTimeZone InputTimeZone { get; set; }
      /// <summary>
      /// Nullable, so an assignment may lack an input time zone, and the same holds for the output
      /// time zone; the group and the holiday are required.
      /// </summary>
      [DataMember]
      [ForeignKey("InputTimeZone")]
      public int? InputTimeZoneId { get; set; }

      [IgnoreDataMember, JsonIgnore]
      public HolidayOutputGroupTimeZone OutputTimeZone { get; set; }
      [DataMember]
      [ForeignKey("OutputTimeZone")]
      public int? OutputTimeZoneId { get; set; }

      [IgnoreDataMember, JsonIgnore]
      public HolidayIOGroup DeviceGroup { get; set; }
      [ForeignKey("DeviceGroup"), Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
      [DataMember]
      public int DeviceGroupId { get; set; }

      [IgnoreDataMember, JsonIgnore]
      public Holiday Holiday { get; set; }
      [ForeignKey("Holiday"), Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
      [DataMember]
      public int HolidayId { get; set; }

      /// <summary>
      /// Reports the assignment category, distinct from the HolidayIOGroup category the group
      /// itself reports.
      /// </summary>
      [IgnoreDataMember, JsonIgnore, NotMapped]
      public PanelChangeAffectsMethod AffectsChanges => PanelChangeAffectsMethod.HolidayIOGroupAssignment;

      /// <summary>
      /// Reads the PartitionId of the HolidayDeviceGroups row whose Id equals DeviceGroupId; if no
      /// row matches, FirstOrDefaultAsync yields 0.
      /// </summary>
      public async Task<int> GetPartitionId(MainDatabaseContext dbContext)
      {
         return await dbContext.HolidayDeviceGroups.Where(a => a.Id == DeviceGroupId).Select(a => a.PartitionId).FirstOrDefaultAsync();
      }
   }
}
