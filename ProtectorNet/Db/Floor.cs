/*
 * Represents one elevator floor that belongs to a customer and to a parent elevator. Validation
 * attributes set name, description, floor number, relay and expander limits, and resource keys
 * give localized messages and labels. Additions, updates and deletions are flagged as panel
 * changes, but name, description and row version are excluded from that tracking. Soft deletion is
 * marked by DeletedOn. The partition is found through the parent elevator's panel rather than
 * being stored on the floor.
 */
using ProtectorNet.ModelBinder;
using Newtonsoft.Json;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using Microsoft.EntityFrameworkCore;
using CommonValidators;
using ProtectorNet.Lang;
using ProtectorNet.PanelChangeTracker;
using FieldDescriptionAttribute = ProtectorNet.CommonActors.FieldDescriptionAttribute;
using PlaceHolderAttribute = ProtectorNet.CommonActors.PlaceHolderAttribute;
using ProtectorNet.CommonActors;

namespace ProtectorNet.Db;

[Serializable]
[DataContract]
public class Floor : IDisplayable, IBelongToACustomer, IAmVersioned, ISoftDeletable, ISupportDefaultValues, IActor,
    IValidatableObject, IAffectPanelChanges, IBelongToAPartitionIndirectly
{
    /// <summary>
    /// Filters Elevators on ParentlId and projects the panel's PartitionId in one query;
    /// FirstOrDefaultAsync returns 0 when no elevator matches.
    /// </summary>
    public async Task<int> GetPartitionId(MainDatabaseContext dbContext)
    {
        return await dbContext.Elevators
            .Where(a => a.Id == ParentlId).Select(a => a.ParentPanel.PartitionId)
            .FirstOrDefaultAsync();
    }
    #region Properties
    /// <summary>
    /// Excluded from mapping and serialization; a flags value that combines add, update and delete.
    /// </summary>
    [JsonIgnore, IgnoreDataMember, System.ComponentModel.DataAnnotations.Schema.NotMapped]
    public PanelChangeAffectsMethod AffectsChanges => PanelChangeAffectsMethod.Add | PanelChangeAffectsMethod.Update | PanelChangeAffectsMethod.Delete;
    [Key]
    [DataMember]
    public int Id { get; set; }

    /// <summary>
    /// Must be 2 to 60 characters and may not contain any of the listed symbols, comma included.
    /// </summary>
    [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
    [StringLength(60, MinimumLength = 2,
        ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
    [DataMember]
    [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',')]
    [FieldDescription(typeof(InputInfo), "Floor_Name_Description")]
    [PlaceHolder(typeof(InputInfo), "Floor_Name_PlaceHolder")]
    [Display(Name = "Floor_Name_Label", ResourceType = typeof(InputInfo))]
    [SupportsModelBinding]
    [IgnorePanelChange]
    public string Name { get; set; }

    /// <summary>
    /// Optional, up to 255 characters; the forbidden list is the same as for Name but allows
    /// commas.
    /// </summary>
    [StringLength(255,
        ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
    [DataMember]
    [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~')]
    [FieldDescription(typeof(InputInfo), "Floor_Description_Description")]
    [PlaceHolder(typeof(InputInfo), "Floor_Description_PlaceHolder")]
    [Display(Name = "Floor_Description_Label", ResourceType = typeof(InputInfo))]
    [SupportsModelBinding]
    [IgnorePanelChange]
    public string Description { get; set; }

    /// <summary>
    /// Unlike the other ranges, this one has no resource message, so it uses the default range
    /// message.
    /// </summary>
    [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
    [Range(-55, 200)]
    [FieldDescription(typeof(InputInfo), "Floor_FloorNumber_Description")]
    [PlaceHolder(typeof(InputInfo), "Floor_FloorNumber_PlaceHolder")]
    [Display(Name = "Floor_FloorNumber_Label", ResourceType = typeof(InputInfo))]
    [SupportsModelBinding]
    [DataMember]
    public int FloorNumber { get; set; }

    [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
    [FieldDescription(typeof(InputInfo), "Floor_Disabled_Description")]
    [PlaceHolder(typeof(InputInfo), "Floor_Disabled_PlaceHolder")]
    [Display(Name = "Floor_Disabled_Label", ResourceType = typeof(InputInfo))]
    [SupportsModelBinding]
    [System.ComponentModel.DefaultValue(false)]
    [DataMember]
    public bool Disabled { get; set; }

    /// <summary>
    /// Accepts 1 to 64; ExpanderIndex below accepts 1 to 8.
    /// </summary>
    [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
    [Range(1, 64, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
    [DataMember]
    public int RelayIndex { get; set; }

    [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
    [Range(1, 8, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
    [DataMember]
    public int ExpanderIndex { get; set; }

    [Bindable(false)]
    public virtual HolidayFloorGroup HolidayTimeZoneGroup { get; set; }

    /// <summary>
    /// Names HolidayTimeZoneGroup as its navigation, and FloorTimeZoneId below is paired with
    /// FloorTimeZone the same way.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Schema.ForeignKey("HolidayTimeZoneGroup")]
    [DataMember]
    [Bindable(false)]
    [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
    [FieldDescription(typeof(InputInfo), "Flor_HolidayTimeZoneGroupId_Description")]
    [PlaceHolder(typeof(InputInfo), "Floor_HolidayTimeZoneGroupId_PlaceHolder")]
    [Display(Name = "Floor_HolidayTimeZoneGroupId_Label", ResourceType = typeof(InputInfo))]
    [SupportsModelBinding]
    public int HolidayTimeZoneGroupId { get; set; }

    [Bindable(false)]
    public virtual FloorTimeZone FloorTimeZone { get; set; }

    [System.ComponentModel.DataAnnotations.Schema.ForeignKey("FloorTimeZone")]
    [DataMember]
    [Bindable(false)]
    [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
    [FieldDescription(typeof(InputInfo), "Floor_FloorTimeZoneId_Description")]
    [PlaceHolder(typeof(InputInfo), "Floor_FloorTimeZoneId_PlaceHolder")]
    [Display(Name = "Floor_FloorTimeZoneId_Label", ResourceType = typeof(InputInfo))]
    [SupportsModelBinding]
    public int FloorTimeZoneId { get; set; }

    /// <summary>
    /// Not stored; true exactly when DeletedOn has a value.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Schema.NotMapped]
    [Bindable(false)]
    public bool Deleted
    {
        get
        {
            if (!DeletedOn.HasValue)
                return false;
            return true;
        }
    }

    [DataMember]
    [Bindable(false)]
    public DateTime? DeletedOn { get; set; }

    /// <summary>
    /// A row-version column that EF Core checks on save, so saving a floor with a stale value
    /// throws DbUpdateConcurrencyException.
    /// </summary>
    [ConcurrencyCheck]
    [Timestamp]
    [IgnorePanelChange]
    public byte[] TimeStamp { get; set; }

    [JsonIgnore, IgnoreDataMember]
    [Bindable(false)]
    public virtual ICollection<APGFloorAssignment> AssignedToGroups { get; set; }

    [Bindable(false)]
    public virtual Elevator Parent { get; set; }

    /// <summary>
    /// Key of the parent elevator; GetPartitionId depends on it to reach the panel's partition.
    /// </summary>
    [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
    [System.ComponentModel.DataAnnotations.Schema.ForeignKey("Parent")]
    [DataMember]
    [Bindable(false)]
    [FieldDescription(typeof(InputInfo), "Floor_ParentId_Description")]
    [PlaceHolder(typeof(InputInfo), "Floor_ParentId_PlaceHolder")]
    [Display(Name = "Floor_ParentId_Label", ResourceType = typeof(InputInfo))]
    public int ParentlId { get; set; }

    [Bindable(false)]
    public virtual Customer Customer { get; set; }

    [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
    [DisplayName("Customer")]
    [System.ComponentModel.DataAnnotations.Schema.ForeignKey("Customer")]
    [DataMember]
    [Bindable(false)]
    public int CustomerId { get; set; }

    [Bindable(false)]
    public virtual ICollection<FloorOneTimeRunTimeZone> OTRTimeZones { get; set; }
    #endregion Properties

    /// <summary>
    /// Hands the whole entity to DefaultsModelManager.
    /// </summary>
    public void SetDefaults()
    {
        DefaultsModelManager.SetToDefaults(this);
    }

    /// <summary>
    /// Adds no checks, so validation rests only on the property attributes.
    /// </summary>
    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        return new List<ValidationResult>();
    }
}
