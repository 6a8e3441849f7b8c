/*
 * Defines the base door entity, stored in the "Doors" table, whose properties carry
 * data-annotation rules for validation, display, model binding and serialization. Subclasses add
 * door kinds, and the DoorType getter turns the runtime type into an enum value. A door belongs to
 * one customer and one hardware panel, and its partition is found through that panel's row rather
 * than stored on the door. Soft deletion works through DeletedOn, and TimeStamp acts as the
 * optimistic-concurrency token for updates.
 */
namespace ProtectorNet.Db
{
    using ProtectorNet.CommonActors;
    using ProtectorNet.PanelChangeTracker;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Threading.Tasks;
    using CommonValidators;
    using Microsoft.EntityFrameworkCore;
    using ProtectorNet.Lang;
    using ProtectorNet.MultiTenant;
    using ProtectorNet.Utilities;
    using ModelBinder;
    using Newtonsoft.Json;

    [Serializable]
    [Table("Doors")]
    [DataContract]
    public class DoorBase : IDisplayable, IBelongToACustomer, IAmVersioned, ISoftDeletable, IActor, IValidatableObject, IAffectPanelChanges, IBelongToAPartitionIndirectly, IBelongToPanel<HardwarePanel>
    {
        /// <summary>
        /// Queries by ParentPanelId alone, so the ParentPanel navigation need not be loaded. If no
        /// panel row has that id, FirstOrDefaultAsync yields the int default, so the result is 0
        /// rather than an exception.
        /// </summary>
        public async Task<int> GetPartitionId(MainDatabaseContext db)
        {
            return await db.Panels.Where(a => a.Id == ParentPanelId).Select(a => a.PartitionId).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Object-level validation adds nothing here: the list is always empty, so every validation
        /// error comes from the property attributes.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var results = new List<ValidationResult>();
            return results;
        }

        /// <summary>
        /// Creating Associations here gives a new door an empty camera list that callers can add to
        /// without a null check.
        /// </summary>
        public DoorBase(Customer customer, string name, string description)
        {
            this.Customer = customer;
            Name = name;
            Description = description;
            Associations = new List<CameraAssociation>();
        }

        /// <summary>
        /// Добавлено для Parking для корректной загрузки объекта имеющего разные действия для загрузки
        /// Если используется конструктор DoorBase(Customer customer, string name, string description), то при загрузке как DoorBase через метод Find() то объект не получиться загрузить  
        /// </summary>
        protected DoorBase()
        {
            // Gives instances built through this constructor the same non-null empty Associations
            // list as the public constructor.
            Associations = new List<CameraAssociation>();
        }


        /// <summary>
        /// Enum subtraction works on the underlying values. When All includes the NetSync bit, the
        /// result is All with only NetSync cleared. The value is computed on each read and never
        /// stored or serialized.
        /// </summary>
        [NotMapped]
        [IgnoreDataMember]
        [Newtonsoft.Json.JsonIgnore]
        public PanelChangeAffectsMethod AffectsChanges => PanelChangeAffectsMethod.All - PanelChangeAffectsMethod.NetSync;


        [DataMember]
        [Key]
        public int Id { get; set; }							// primary key

        /// <summary>
        /// A name must have 2 to 60 characters. The blocked set includes ',', which Description
        /// allows. Name, Description and Priority carry IgnorePanelChange, while the hardware
        /// settings in the region below do not.
        /// </summary>
        [DataMember]
        [FieldDescription(typeof(InputInfo), "Door_Name_Description")]
        [PlaceHolder(typeof(InputInfo), "Door_Name_PlaceHolder")]
        [Display(Name = "Door_Name_Label", ResourceType = typeof(InputInfo))]
        [StringLength(60, MinimumLength = 2, 
            ErrorMessageResourceName = "AttributeStringLength", 
            ErrorMessageResourceType = typeof(ProtectorNet.Lang.Validation))]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
        [SupportsModelBinding]
        [IgnorePanelChange]
        public string Name { get; set; }					// name

        /// <summary>
        /// Not required, so null or empty passes, and at most 255 characters are allowed. Its
        /// blocked characters are Name's list without the comma.
        /// </summary>
        [DataMember]
        [FieldDescription(typeof(InputInfo), "Door_Description_Description")]
        [PlaceHolder(typeof(InputInfo), "Door_Description_PlaceHolder")]
        [Display(Name = "Door_Description_Label", ResourceType = typeof(InputInfo))]
        [StringLength(255, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(ProtectorNet.Lang.Validation))]
        [MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~' })]
        [SupportsModelBinding]
        [IgnorePanelChange]
        public string Description { get; set; }			// description

        /// <summary>
        /// Accepts 0 through 99. Since the type is a non-nullable int, an unset value reaches
        /// validation as 0.
        /// </summary>
        [DataMember]
        [Range(0, 99, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(ProtectorNet.Lang.Validation))]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DefaultValue(0)]
        [FieldDescription(typeof (InputInfo), "Door_Priority_Description")]
        [PlaceHolder(typeof(InputInfo), "Door_Priority_PlaceHolder")]
        [Display(Name = "Door_Priority_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding]
        [IgnorePanelChange]
        public int Priority { get; set; }				// priority

        /// <summary>
        /// Not mapped, so it is derived on every read from DeletedOn and never stored. A door with
        /// DeletedOn = null reports false, and one with any timestamp reports true.
        /// </summary>
        [NotMapped]
        [Bindable(false)]
        public bool Deleted
        {
            get 
            {
                if (!this.DeletedOn.HasValue)
                    return false;
                else
                    return true;
            }         
        }

        /// <summary>
        /// Setting a timestamp here is what marks the row as soft-deleted, and clearing it back to
        /// null restores the door.
        /// </summary>
        [DataMember]
        [Bindable(false)]
        public DateTime? DeletedOn { get; set; }   // time stamp when this entity was "soft-deleted"

        /// <summary>
        /// Entity Framework Core uses this as a row version. An update or delete whose TimeStamp no
        /// longer matches the stored row affects no rows and raises a concurrency exception, so it
        /// must be carried through edit round trips.
        /// </summary>
        [ConcurrencyCheck]
        [Timestamp]
        [IgnorePanelChange]
        public byte[] TimeStamp { get; set;}

        /// <summary>
        /// Read-only and computed from the runtime type. It has no setter, so a client cannot
        /// choose the door kind through it.
        /// </summary>
        [IgnorePanelChange]
        [DataMember]
        public DoorType DoorType 
        {
            get
            {
                // An 'is' test also matches derived types, so the order of these checks decides
                // the result for any class that matches more than one of them. UnmanagedDoor maps
                // to CommitSoftwareLock, and a type matching none of the four, including a plain
                // DoorBase, reports Unknown.
                if (this is MonitoredDoor)
                    return DoorType.MonitoredDoor;
                else if (this is SchlageLock)
                    return DoorType.SchlageLock;
                else if (this is Door)
                    return DoorType.Door;
                else if (this is UnmanagedDoor)
                    return DoorType.CommitSoftwareLock;
                else
                    return DoorType.Unknown;
            }
        }

        /// <summary>
        /// Slot number on the parent panel, from 0 to 15. Null means no slot is assigned; the Range
        /// rule lets null pass.
        /// </summary>
        [DataMember]
        [Range(0, 15, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(ProtectorNet.Lang.Validation))]
        [Bindable(false)]    // always do not update this property from client side.
        [FieldDescription(typeof(InputInfo), "Door_IndexOnPanel_Description")]
        [PlaceHolder(typeof(InputInfo), "Door_IndexOnPanel_PlaceHolder")]
        [Display(Name = "Door_IndexOnPanel_Label", ResourceType = typeof(InputInfo))]
        public int? IndexOnPanel { get; set; }

        #region settings
        /// <summary>
        /// DefaultValue is only metadata and does not initialize the property, so every nullable
        /// setting in this region stays null until it is set.
        /// </summary>
        [DataMember]
        [DefaultValue(false)]
        [FieldDescription(typeof(InputInfo), "Door_DisableForcedOpen_Description")]
        [PlaceHolder(typeof(InputInfo), "Door_DisableForcedOpen_PlaceHolder")]
        [Display(Name = "Door_DisableForcedOpen_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding]
        public bool? DisableForcedOpen { get; set; }

        [DataMember]
        [DefaultValue(false)]
        [FieldDescription(typeof(InputInfo), "Door_DisableHeldOpen_Description")]
        [PlaceHolder(typeof(InputInfo), "Door_DisableHeldOpen_PlaceHolder")]
        [Display(Name = "Door_DisableHeldOpen_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding]
        public bool? DisableHeldOpen { get; set; }

        [DataMember]
        [DefaultValue(false)]
        [FieldDescription(typeof(InputInfo), "Door_DisableForcedOpenBuzzer_Description")]
        [PlaceHolder(typeof(InputInfo), "Door_DisableForcedOpenBuzzer_PlaceHolder")]
        [Display(Name = "Door_DisableForcedOpenBuzzer_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding]
        public bool? DisableForcedOpenBuzzer { get; set; }

        [DataMember]
        [DefaultValue(false)]
        [FieldDescription(typeof(InputInfo), "Door_DisableForcedOpenBuzzerStoppedByDoorClose_Description")]
        [PlaceHolder(typeof(InputInfo), "Door_DisableForcedOpenBuzzerStoppedByDoorClose_PlaceHolder")]
        [Display(Name = "Door_DisableForcedOpenBuzzerStoppedByDoorClose_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding]
        public bool? DisableForcedOpenBuzzerStoppedByDoorClose { get; set; }

        [DataMember]
        [DefaultValue(false)]
        [FieldDescription(typeof(InputInfo), "Door_DisableHeldOpenBuzzer_Description")]
        [PlaceHolder(typeof(InputInfo), "Door_DisableHeldOpenBuzzer_PlaceHolder")]
        [Display(Name = "Door_DisableHeldOpenBuzzer_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding]
        public bool? DisableHeldOpenBuzzer { get; set; }

        [DataMember]
        [DefaultValue(false)]
        [FieldDescription(typeof(InputInfo), "Door_DisableHeldOpenBuzzerStoppedByDoorClose_Description")]
        [PlaceHolder(typeof(InputInfo), "Door_DisableHeldOpenBuzzerStoppedByDoorClose_PlaceHolder")]
        [Display(Name = "Door_DisableHeldOpenBuzzerStoppedByDoorClose_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding]
        public bool? DisableHeldOpenBuzzerStoppedByDoorClose { get; set; }

        /// <summary>
        /// The only boolean setting in this region whose declared default is true.
        /// </summary>
        [DataMember]
        [DefaultValue(true)]
        [FieldDescription(typeof(InputInfo), "Door_DisableUnlockByMotion_Description")]
        [PlaceHolder(typeof(InputInfo), "Door_DisableUnlockByMotion_PlaceHolder")]
        [Display(Name = "Door_DisableUnlockByMotion_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding]
        public bool? DisableUnlockByMotion { get; set; }

        [DataMember]
        [DefaultValue(false)]
        [FieldDescription(typeof(InputInfo), "Door_DisableLockAfterDoorOpen_Description")]
        [PlaceHolder(typeof(InputInfo), "Door_DisableLockAfterDoorOpen_PlaceHolder")]
        [Display(Name = "Door_DisableLockAfterDoorOpen_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding]
        public bool? DisableLockAfterDoorOpen { get; set; }

        /// <summary>
        /// All timings below are in milliseconds. This one accepts 1000 to 300000, that is 1 s to 5
        /// min, with a declared default of 20000 (20 s). As with the other nullable ranges, null
        /// passes validation.
        /// </summary>
        [DataMember]
        [Range(1000, 300000, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(ProtectorNet.Lang.Validation))]
        [DefaultValue(20000)]
        [UnitType(UnitTypes.Milliseconds, 100, 100)]
        [FieldDescription(typeof(InputInfo), "Door_AllowedHeldOpenTime_Description")]
        [PlaceHolder(typeof(InputInfo), "Door_AllowedHeldOpenTime_PlaceHolder")]
        [Display(Name = "Door_AllowedHeldOpenTime_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding]
        public int? AllowedHeldOpenTime { get; set; }

        /// <summary>
        /// Accepts 0 to 60000 ms, with a declared default of 0, meaning no delay.
        /// </summary>
        [DataMember]
        [Range(0, 60000, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(ProtectorNet.Lang.Validation))]
        [DefaultValue(0)]
        [UnitType(UnitTypes.Milliseconds, 100, 100)]
        [FieldDescription(typeof(InputInfo), "Door_UnlockDelay_Description")]
        [PlaceHolder(typeof(InputInfo), "Door_UnlockDelay_PlaceHolder")]
        [Display(Name = "Door_UnlockDelay_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding]
        public int? UnlockDelay { get; set; }

        /// <summary>
        /// Accepts 700 to 60000 ms, with a declared default of 5000 (5 s). Values below 700, such
        /// as 500, fail validation.
        /// </summary>
        [DataMember]
        [Range(700, 60000, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(ProtectorNet.Lang.Validation))]
        [DefaultValue(5000)]
        [UnitType(UnitTypes.Milliseconds, 100, 100)]
        [FieldDescription(typeof(InputInfo), "Door_UnlockTime_Description")]
        [PlaceHolder(typeof(InputInfo), "Door_UnlockTime_PlaceHolder")]
        [Display(Name = "Door_UnlockTime_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding]
        public int? UnlockTime { get; set; }

        /// <summary>
        /// Accepts 2000 to 25500 ms, with a declared default of 5000. It has no display metadata,
        /// unlike the timings above.
        /// </summary>
        [DataMember]
        [Range(2000, 25500, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(ProtectorNet.Lang.Validation))]
        [DefaultValue(5000)]
        [UnitType(UnitTypes.Milliseconds, 100, 100)]
        [SupportsModelBinding]
        public int? RexTimeout { get; set; }

        /// <summary>
        /// Accepts 0 to 31 and has no declared default, so it stays null unless set.
        /// </summary>
        [DataMember]
        [Range(0, 31, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(ProtectorNet.Lang.Validation))]
        [SupportsModelBinding]
        public int? KeepDoorUnlockedWhileInputActive { get; set; }

        /// <summary>
        /// The only setting in this region with a field description but no label or placeholder.
        /// </summary>
        [DataMember]
        [DefaultValue(true)]
        [SupportsModelBinding]
        [FieldDescription(typeof(InputInfo), "Door_UseGlobalBuzzer_Description")]
        public bool? UseGlobalBuzzer { get; set; }
        #endregion

        /// <summary>
        /// The inside and outside readers are optional, each linked through its own nullable
        /// foreign key below. None of the reader properties can be bound from client input.
        /// </summary>
        [DataMember]
        [Bindable(false)]
        public Reader InsideReader { get; set; }

        /// <summary>
        /// Nullable, so a door may have no inside reader.
        /// </summary>
        [DataMember]
        [ForeignKey("InsideReader")]
        [Bindable(false)]
        [FieldDescription(typeof(InputInfo), "Door_InsideReaderId_Description")]
        [PlaceHolder(typeof(InputInfo), "Door_InsideReaderId_PlaceHolder")]
        [Display(Name = "Door_InsideReaderId_Label", ResourceType = typeof(InputInfo))]
        public int? InsideReaderId { get; set; }

        [DataMember]
        [Bindable(false)]
        public Reader OutsideReader { get; set; }

        [DataMember]
        [ForeignKey("OutsideReader")]
        [Bindable(false)]
        [FieldDescription(typeof(InputInfo), "Door_OutsideReaderId_Description")]
        [PlaceHolder(typeof(InputInfo), "Door_OutsideReaderId_PlaceHolder")]
        [Display(Name = "Door_OutsideReaderId_Label", ResourceType = typeof(InputInfo))]
        public int? OutsideReaderId { get; set; }

        [DataMember]
        [Bindable(false)]
        [IgnorePanelChange]
        public CameraIntegrator CameraIntegrator { get; set; }

        /// <summary>
        /// The column name is given explicitly and matches the property name.
        /// </summary>
        [DataMember]
        [ForeignKey("CameraIntegrator")]
        [Column("CameraIntegratorId")]
        [Bindable(false)]
        [SupportsModelBinding]
        [IgnorePanelChange]
        public int? CameraIntegratorId { get; set; }

        [Bindable(false)]
        public HardwarePanel ParentPanel { get; set; }

        /// <summary>
        /// Required and non-nullable, so every door row must point at a panel. GetPartitionId
        /// depends on this value.
        /// </summary>
        [DataMember]
        [ForeignKey("ParentPanel")]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [Bindable(false)]
        [FieldDescription(typeof(InputInfo), "Door_ParentPanelId_Description")]
        [PlaceHolder(typeof(InputInfo), "Door_ParentPanelId_PlaceHolder")]
        [Display(Name = "Door_ParentPanelId_Label", ResourceType = typeof(InputInfo))]
        public int ParentPanelId { get; set; }

        [Bindable(false)]
        [IgnorePanelChange]
        public Customer Customer { get; set; }

        /// <summary>
        /// Required owner key. The public constructor sets the Customer navigation, which Entity
        /// Framework uses to fill this key when saving.
        /// </summary>
        [DataMember]
        [ForeignKey("Customer")]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DisplayName("Customer")]
        [Bindable(false)]
        [IgnorePanelChange]
        public int CustomerId { get; set; }

        /// <summary>
        /// Paired with the Door navigation on CameraAssociation through InverseProperty. Both
        /// constructors start it as an empty list.
        /// </summary>
        [Bindable(false)]
        [IgnorePanelChange]
        [InverseProperty("Door")]
        public ICollection<CameraAssociation> Associations { get; set; }

        /// <summary>
        /// Has no ForeignKey attribute. Entity Framework Core links it to the AlarmPartition
        /// navigation below by its naming convention (navigation name plus "Id"). Null means no
        /// alarm partition.
        /// </summary>
        [DataMember]
        [Bindable(false)]
        [SupportsModelBinding]
        public int? AlarmPartitionId { get; set; }

        [Bindable(false)]
        public Alarm.AlarmPartition AlarmPartition { get; set; }
    }
}
