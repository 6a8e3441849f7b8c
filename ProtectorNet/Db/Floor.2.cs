/*
 * Describes one floor served by an elevator: which relay on which IO8 expander switches it, its
 * floor number, and the holiday group and floor time zone tied to it. ElevatorPanel.CreateRelayMap
 * reads ExpanderIndex and RelayIndex to place the floor in the relay grid. It skips floors with
 * DeletedOn set, so deletion is marked by a timestamp rather than by removing the row. A floor has
 * no partition of its own, and GetPartitionId reaches one through the parent elevator's panel.
 * Validation rests on the data annotations, since Validate adds no results.
 */
#nullable disable

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using ProtectorNet.PanelChangeTracker;
using ProtectorNet.CommonActors;
using ProtectorNet.ModelBinder;
using ProtectorNet.Lang;

namespace ProtectorNet.Db
{
    [Serializable]
    [DataContract]
    public class Floor : IDisplayable, IBelongToACustomer, IAmVersioned, ISoftDeletable, ISupportDefaultValues, IActor,
        IValidatableObject, IAffectPanelChanges, IBelongToAPartitionIndirectly
    {
        /// <summary>
        /// Finds the parent elevator by ParentlId and projects its panel's PartitionId within the
        /// database query. If no elevator has that id, FirstOrDefaultAsync yields 0.
        /// </summary>
        public async Task<int> GetPartitionId(MainDatabaseContext dbContext)
        {
            return await dbContext.Elevators
              .Where(a => a.Id == this.ParentlId)
              .Select(a => a.ParentPanel.PartitionId)
              .FirstOrDefaultAsync();
        }

        /// <summary>
        /// Adds, updates and deletes of a floor are all reported as panel-affecting, combined as
        /// flags of one value.
        /// </summary>
        [IgnoreDataMember, JsonIgnore]
        [NotMapped]
        public PanelChangeAffectsMethod AffectsChanges =>
            PanelChangeAffectsMethod.Add | PanelChangeAffectsMethod.Update | PanelChangeAffectsMethod.Delete;

        [DataMember]
        [Key]
        public int Id { get; set; }

        /// <summary>
        /// Name must be 2 to 60 characters and may not contain any of the listed symbols, comma
        /// included; the Description rule below allows commas.
        /// </summary>
        [DataMember]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [StringLength(60, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation), MinimumLength = 2)]
        [CommonValidators.MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',')]
        [FieldDescription(typeof(InputInfo), nameof(InputInfo.Floor_Name_Description))]
        [PlaceHolder(typeof(InputInfo), nameof(InputInfo.Floor_Name_PlaceHolder))]
        [Display(Name = nameof(InputInfo.Floor_Name_Label), ResourceType = typeof(InputInfo))]
        [SupportsModelBinding]
        [IgnorePanelChange]
        public string Name { get; set; }

        [DataMember]
        [StringLength(255, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [CommonValidators.MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~')]
        [FieldDescription(typeof(InputInfo), nameof(InputInfo.Floor_Description_Description))]
        [PlaceHolder(typeof(InputInfo), nameof(InputInfo.Floor_Description_PlaceHolder))]
        [Display(Name = nameof(InputInfo.Floor_Description_Label), ResourceType = typeof(InputInfo))]
        [SupportsModelBinding]
        [IgnorePanelChange]
        public string Description { get; set; }

        /// <summary>
        /// FloorNumber runs from -55 to 200 and is separate from the relay position. CreateRelayMap
        /// copies it into the floor's map cell.
        /// </summary>
        [DataMember]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [Range(-55, 200)]
        [FieldDescription(typeof(InputInfo), nameof(InputInfo.Floor_FloorNumber_Description))]
        [PlaceHolder(typeof(InputInfo), nameof(InputInfo.Floor_FloorNumber_PlaceHolder))]
        [Display(Name = nameof(InputInfo.Floor_FloorNumber_Label), ResourceType = typeof(InputInfo))]
        [SupportsModelBinding]
        public int FloorNumber { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [FieldDescription(typeof(InputInfo), nameof(InputInfo.Floor_Disabled_Description))]
        [PlaceHolder(typeof(InputInfo), nameof(InputInfo.Floor_Disabled_PlaceHolder))]
        [Display(Name = nameof(InputInfo.Floor_Disabled_Label), ResourceType = typeof(InputInfo))]
        [SupportsModelBinding]
        [DefaultValue(false)]
        [DataMember]
        public bool Disabled { get; set; }

        /// <summary>
        /// RelayIndex is 1-based and is matched against ExpanderAssignment.Index when the relay map
        /// is built.
        /// </summary>
        [DataMember]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [Range(1, 64, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
        public int RelayIndex { get; set; }

        /// <summary>
        /// ExpanderIndex is 1-based, from 1 to 8, and is matched against Expander.Index. A value
        /// above the panel's NumberOfIO8Expanders leaves the floor out of the relay map.
        /// </summary>
        [DataMember]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [Range(1, 8, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
        public int ExpanderIndex { get; set; }

        [Bindable(false)]
        public virtual HolidayFloorGroup HolidayTimeZoneGroup { get; set; }

        [ForeignKey(nameof(HolidayTimeZoneGroup))]
        [DataMember]
        [Bindable(false)]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [FieldDescription(typeof(InputInfo), nameof(InputInfo.Flor_HolidayTimeZoneGroupId_Description))]
        [PlaceHolder(typeof(InputInfo), nameof(InputInfo.Floor_HolidayTimeZoneGroupId_PlaceHolder))]
        [Display(Name = nameof(InputInfo.Floor_HolidayTimeZoneGroupId_Label), ResourceType = typeof(InputInfo))]
        [SupportsModelBinding]
        public int HolidayTimeZoneGroupId { get; set; }

        [Bindable(false)]
        public virtual FloorTimeZone FloorTimeZone { get; set; }

        [ForeignKey(nameof(FloorTimeZone))]
        [DataMember]
        [Bindable(false)]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [FieldDescription(typeof(InputInfo), nameof(InputInfo.Floor_FloorTimeZoneId_Description))]
        [PlaceHolder(typeof(InputInfo), nameof(InputInfo.Floor_FloorTimeZoneId_PlaceHolder))]
        [Display(Name = nameof(InputInfo.Floor_FloorTimeZoneId_Label), ResourceType = typeof(InputInfo))]
        [SupportsModelBinding]
        public int FloorTimeZoneId { get; set; }

        /// <summary>
        /// Deleted is computed from DeletedOn and is not stored, so setting DeletedOn is what marks
        /// a floor as deleted.
        /// </summary>
        [NotMapped, Bindable(false)]
        public bool Deleted { get { return DeletedOn.HasValue ? true : false; } }

        [DataMember]
        [Bindable(false)]
        public DateTime? DeletedOn { get; set; }

        /// <summary>
        /// As an EF Core concurrency token, TimeStamp is compared on update. Saving a row that
        /// changed after it was read fails with a concurrency exception.
        /// </summary>
        [ConcurrencyCheck, Timestamp, IgnorePanelChange]
        public byte[] TimeStamp { get; set; }


        [IgnoreDataMember, JsonIgnore]
        [Bindable(false)]
        public virtual ICollection<APGFloorAssignment> AssignedToGroups { get; set; }


        [Bindable(false)]
        public virtual Elevator Parent { get; set; }

        /// <summary>
        /// ParentlId is the foreign key to the owning Elevator, and GetPartitionId looks the
        /// elevator up by it.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [ForeignKey(nameof(Parent))]
        [DataMember]
        [Bindable(false)]
        [FieldDescription(typeof(InputInfo), nameof(InputInfo.Floor_ParentId_Description))]
        [PlaceHolder(typeof(InputInfo), nameof(InputInfo.Floor_ParentId_PlaceHolder))]
        [Display(Name = nameof(InputInfo.Floor_ParentId_Label), ResourceType = typeof(InputInfo))]
        public int ParentlId { get; set; }



        [Bindable(false)]
        public virtual Customer Customer { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DisplayName("Customer")]
        [ForeignKey(nameof(Customer))]
        [DataMember]
        [Bindable(false)]
        public int CustomerId { get; set; }

        [Bindable(false)]
        public virtual ICollection<FloorOneTimeRunTimeZone> OTRTimeZones { get; set; }


        public void SetDefaults() => DefaultsModelManager.SetToDefaults(this);
        /// <summary>
        /// Returns an empty list, so a floor's validity depends only on its attributes.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            return new List<ValidationResult>();
        }
    }
}
