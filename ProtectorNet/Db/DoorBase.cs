/*
 * Maps one row of the Doors table to a door entity shared by every door kind, with validation,
 * display and binding rules carried as attributes on each property. DoorType reports the door kind
 * by testing the instance's runtime type, and GetPartitionId finds the door's partition through
 * its parent panel rather than storing one. Reader, camera, panel, customer and alarm partition
 * links each pair a navigation property with a foreign key. Tags, Associations and the computed
 * members stay out of serialization, and the constructors guarantee Associations is never null.
 */
using ProtectorNet;
using ProtectorNet.CommonActors;
using CommonValidators;
using ProtectorNet.ModelBinder;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using ProtectorNet.Lang;
using ProtectorNet.PanelChangeTracker;
using ProtectorNet.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;

namespace ProtectorNet.Db
{
    [Serializable]
    [DataContract]
    [Table("Doors")]
    public class DoorBase : IDisplayable, IBelongToACustomer, IAmVersioned, ISoftDeletable, IActor, IValidatableObject, IAffectPanelChanges, IBelongToAPartitionIndirectly, IBelongToPanel<HardwarePanel>, ITagged
    {
        /// <summary>
        /// Runs one query on Panels for the row whose Id equals ParentPanelId and returns its
        /// PartitionId; when no such panel exists FirstOrDefaultAsync yields 0, so callers get 0
        /// rather than an exception.
        /// </summary>
        public async Task<int> GetPartitionId(MainDatabaseContext db)
        {
            return await db.Panels.Where(a => a.Id == this.ParentPanelId).Select(a => a.PartitionId).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Returns an empty list every time, so validation of a door comes only from the data
        /// annotation attributes on its properties.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            return new List<ValidationResult>();
        }

        /// <summary>
        /// Combines the Patch, Post and Put flags; it is computed, not stored, and kept out of both
        /// serializers and the mapped columns.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        [NotMapped]
        public PanelChangeAffectsMethod AffectsChanges => PanelChangeAffectsMethod.Patch | PanelChangeAffectsMethod.Post | PanelChangeAffectsMethod.Put;

        [Key]
        [DataMember]
        public int Id { get; set; }

        /// <summary>
        /// A name must be 2 to 60 characters and may not contain any of the listed symbols, comma
        /// included.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [StringLength(60, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation), MinimumLength = 2)]
        [DataMember]
        [MayNotContainValidator(new[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
        [FieldDescription(typeof(InputInfo), "Door_Name_Description")]
        [PlaceHolder(typeof(InputInfo), "Door_Name_PlaceHolder")]
        [Display(Name = "Door_Name_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding()]
        [IgnorePanelChange]
        public string Name { get; set; }
        
        /// <summary>
        /// Up to 255 characters with no minimum, so an empty or null description passes; the
        /// forbidden set matches Name's except that a comma is allowed here.
        /// </summary>
        [StringLength(255, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [MayNotContainValidator(new[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~' })]
        [FieldDescription(typeof(InputInfo), "Door_Description_Description")]
        [PlaceHolder(typeof(InputInfo), "Door_Description_PlaceHolder")]
        [Display(Name = "Door_Description_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding()]
        [IgnorePanelChange]
        public string Description { get; set; }
        
        /// <summary>
        /// Accepted values run from 0 to 99 inclusive; DefaultValue only records 0 for tools that
        /// read it and does not set the property.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [Range(0, 99, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [DefaultValue(0)]
        [FieldDescription(typeof(InputInfo), "Door_Priority_Description")]
        [PlaceHolder(typeof(InputInfo), "Door_Priority_PlaceHolder")]
        [Display(Name = "Door_Priority_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding()]
        [IgnorePanelChange]
        public int Priority { get; set; }

        /// <summary>
        /// Derived from DeletedOn and not stored: any value in DeletedOn means deleted and null
        /// means active, so soft deletion is done by setting DeletedOn.
        /// </summary>
        [NotMapped]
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
        /// Row version that EF Core uses as a concurrency token: an update whose stored value no
        /// longer matches fails with a concurrency exception instead of overwriting another
        /// writer's change.
        /// </summary>
        [ConcurrencyCheck]
        [Timestamp]
        [IgnorePanelChange]
        public byte[] TimeStamp { get; set; }

        /// <summary>
        /// Checks run top to bottom and the first matching type wins, so an instance that passes
        /// several is tests gets the earliest one; reordering them can change the reported kind,
        /// and anything unmatched is Unknown.
        /// </summary>
        [IgnorePanelChange]
        [DataMember]
        public DoorType DoorType
        {
            get
            {
                if (this is MonitoredDoor)
                    return DoorType.Monitored;
                if (this is SchlageLock)
                    return DoorType.SchlageLock;
                if (this is DSRAccessPoint)
                    return DoorType.AssaLock;
                if (this is EvoSaffireLockset)
                    return DoorType.EvoSaffire;
                if (this is TornetraLockset)
                    return DoorType.TorneTra;
                if (this is LocksetIntegrationDoor)
                    return DoorType.LocksetIntegration;
                if (this is Door)
                    return DoorType.Managed;
                if (this is UnmanagedDoor)
                    return DoorType.Unmanaged;
                return DoorType.Unknown;
            }
        }

        /// <summary>
        /// Optional slot on the parent panel, limited to 0 to 15 when set; a null value passes the
        /// Range check.
        /// </summary>
        [Range(0, 15, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [Bindable(false)]
        [FieldDescription(typeof(InputInfo), "Door_IndexOnPanel_Description")]
        [PlaceHolder(typeof(InputInfo), "Door_IndexOnPanel_PlaceHolder")]
        [Display(Name = "Door_IndexOnPanel_Label", ResourceType = typeof(InputInfo))]
        public int? IndexOnPanel { get; set; }

        // Door allowance flags

        [DataMember]
        [DefaultValue(false)]
        [FieldDescription(typeof(InputInfo), "Door_DisableForcedOpen_Description")]
        [PlaceHolder(typeof(InputInfo), "Door_DisableForcedOpen_PlaceHolder")]
        [Display(Name = "Door_DisableForcedOpen_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding()]
        public bool? DisableForcedOpen { get; set; }
        
        /// <summary>
        /// These nullable flags have three states; null means never set, because DefaultValue only
        /// describes a default and leaves the property null on a new instance.
        /// </summary>
        [DataMember]
        [DefaultValue(false)]
        [FieldDescription(typeof(InputInfo), "Door_DisableHeldOpen_Description")]
        [PlaceHolder(typeof(InputInfo), "Door_DisableHeldOpen_PlaceHolder")]
        [Display(Name = "Door_DisableHeldOpen_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding()]
        public bool? DisableHeldOpen { get; set; }

        [DataMember]
        [DefaultValue(false)]
        [FieldDescription(typeof(InputInfo), "Door_DisableForcedOpenBuzzer_Description")]
        [PlaceHolder(typeof(InputInfo), "Door_DisableForcedOpenBuzzer_PlaceHolder")]
        [Display(Name = "Door_DisableForcedOpenBuzzer_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding()]
        public bool? DisableForcedOpenBuzzer { get; set; }

        [DataMember]
        [DefaultValue(false)]
        [FieldDescription(typeof(InputInfo), "Door_DisableForcedOpenBuzzerStoppedByDoorClose_Description")]
        [PlaceHolder(typeof(InputInfo), "Door_DisableForcedOpenBuzzerStoppedByDoorClose_PlaceHolder")]
        [Display(Name = "Door_DisableForcedOpenBuzzerStoppedByDoorClose_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding()]
        public bool? DisableForcedOpenBuzzerStoppedByDoorClose { get; set; }

        [DataMember]
        [DefaultValue(false)]
        [FieldDescription(typeof(InputInfo), "Door_DisableHeldOpenBuzzer_Description")]
        [PlaceHolder(typeof(InputInfo), "Door_DisableHeldOpenBuzzer_PlaceHolder")]
        [Display(Name = "Door_DisableHeldOpenBuzzer_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding()]
        public bool? DisableHeldOpenBuzzer { get; set; }

        [DataMember]
        [DefaultValue(false)]
        [FieldDescription(typeof(InputInfo), "Door_DisableHeldOpenBuzzerStoppedByDoorClose_Description")]
        [PlaceHolder(typeof(InputInfo), "Door_DisableHeldOpenBuzzerStoppedByDoorClose_PlaceHolder")]
        [Display(Name = "Door_DisableHeldOpenBuzzerStoppedByDoorClose_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding()]
        public bool? DisableHeldOpenBuzzerStoppedByDoorClose { get; set; }

        /// <summary>
        /// Unlike the other Disable flags, its documented default is true.
        /// </summary>
        [DataMember]
        [DefaultValue(true)]
        [FieldDescription(typeof(InputInfo), "Door_DisableUnlockByMotion_Description")]
        [PlaceHolder(typeof(InputInfo), "Door_DisableUnlockByMotion_PlaceHolder")]
        [Display(Name = "Door_DisableUnlockByMotion_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding()]
        public bool? DisableUnlockByMotion { get; set; }

        [DataMember]
        [DefaultValue(false)]
        [FieldDescription(typeof(InputInfo), "Door_DisableLockAfterDoorOpen_Description")]
        [PlaceHolder(typeof(InputInfo), "Door_DisableLockAfterDoorOpen_PlaceHolder")]
        [Display(Name = "Door_DisableLockAfterDoorOpen_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding()]
        public bool? DisableLockAfterDoorOpen { get; set; }

        /// <summary>
        /// Milliseconds from 1000 to 300000, that is 1 second to 5 minutes, with a documented
        /// default of 20000 (20 seconds); null skips the range check.
        /// </summary>
        [Range(1000, 300000, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [DefaultValue(20000)]
        [UnitType(UnitTypes.Time_Ms, 100, 100)]
        [FieldDescription(typeof(InputInfo), "Door_AllowedHeldOpenTime_Description")]
        [PlaceHolder(typeof(InputInfo), "Door_AllowedHeldOpenTime_PlaceHolder")]
        [Display(Name = "Door_AllowedHeldOpenTime_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding()]
        public int? AllowedHeldOpenTime { get; set; }

        /// <summary>
        /// Milliseconds from 0 to 60000; the documented default of 0 means no delay.
        /// </summary>
        [Range(0, 60000, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [DefaultValue(0)]
        [UnitType(UnitTypes.Time_Ms, 100, 100)]
        [FieldDescription(typeof(InputInfo), "Door_UnlockDelay_Description")]
        [PlaceHolder(typeof(InputInfo), "Door_UnlockDelay_PlaceHolder")]
        [Display(Name = "Door_UnlockDelay_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding()]
        public int? UnlockDelay { get; set; }

        /// <summary>
        /// Milliseconds from 700 to 60000, so the shortest allowed value is 0.7 seconds and the
        /// documented default 5000 is 5 seconds.
        /// </summary>
        [Range(700, 60000, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [DefaultValue(5000)]
        [UnitType(UnitTypes.Time_Ms, 100, 100)]
        [FieldDescription(typeof(InputInfo), "Door_UnlockTime_Description")]
        [PlaceHolder(typeof(InputInfo), "Door_UnlockTime_PlaceHolder")]
        [Display(Name = "Door_UnlockTime_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding()]
        public int? UnlockTime { get; set; }

        /// <summary>
        /// Milliseconds from 2000 to 25500, default 5000; unlike the timings above it carries no
        /// description, placeholder or label resources.
        /// </summary>
        [Range(2000, 25500, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [DefaultValue(5000)]
        [UnitType(UnitTypes.Time_Ms, 100, 100)]
        [SupportsModelBinding()]
        public int? RexTimeout { get; set; }

        /// <summary>
        /// Limited to 0 to 31 when set; null passes.
        /// </summary>
        [SupportsModelBinding()]
        [DataMember]
        [Range(0, 31, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
        public int? KeepDoorUnlockedWhileInputActive { get; set; }

        [DataMember]
        [SupportsModelBinding()]
        public int? DoNotUnlockInput { get; set; }

        [DataMember]
        [SupportsModelBinding()]
        public bool? DoNotUnlockInputOutsideRequestOnly { get; set; }

        [DataMember]
        [SupportsModelBinding()]
        public bool? DoNotUnlockInputWhenOff { get; set; }

        [DataMember]
        [SupportsModelBinding()]
        public bool? KeepUnlockedInputWhenOff { get; set; }

        [System.ComponentModel.DefaultValue(true)]
        [DataMember]
        [SupportsModelBinding()]
        [FieldDescription(typeof(InputInfo), "Door_UseGlobalBuzzer_Description")]
        public bool? UseGlobalBuzzer { get; set; }

        [DataMember]
        [DefaultValue(false)]
        [FieldDescription(typeof(InputInfo), "Door_DisableVisitorPass_Description")]
        [PlaceHolder(typeof(InputInfo), "Door_DisableVisitorPass_PlaceHolder")]
        [Display(Name = "Door_DisableVisitorPass_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding()]
        public bool? DisableVisitorPass { get; set; }

        /// <summary>
        /// Reader IN
        /// </summary>
        [Bindable(false)]
        [DataMember]
        public Reader InsideReader { get; set; }

        /// <summary>
        /// Foreign key for InsideReader, tied to it by the ForeignKey attribute; null leaves the
        /// door without an inside reader.
        /// </summary>
        [ForeignKey("InsideReader")]
        [DataMember]
        [Bindable(false)]
        [FieldDescription(typeof(InputInfo), "Door_InsideReaderId_Description")]
        [PlaceHolder(typeof(InputInfo), "Door_InsideReaderId_PlaceHolder")]
        [Display(Name = "Door_InsideReaderId_Label", ResourceType = typeof(InputInfo))]
        public int? InsideReaderId { get; set; }

        /// <summary>
        /// Reader OUT
        /// </summary>
        [Bindable(false)]
        [DataMember]
        public Reader OutsideReader { get; set; }

        /// <summary>
        /// Same pairing for OutsideReader; the two reader keys are independent, so either, both or
        /// neither may be set.
        /// </summary>
        [ForeignKey("OutsideReader")]
        [DataMember]
        [Bindable(false)]
        [FieldDescription(typeof(InputInfo), "Door_OutsideReaderId_Description")]
        [PlaceHolder(typeof(InputInfo), "Door_OutsideReaderId_PlaceHolder")]
        [Display(Name = "Door_OutsideReaderId_Label", ResourceType = typeof(InputInfo))]
        public int? OutsideReaderId { get; set; }

        [Bindable(false)]
        [DataMember]
        [IgnorePanelChange]
        public CameraIntegrator CameraIntegrator { get; set; }

        /// <summary>
        /// Optional camera link stored in the CameraIntegratorId column; it accepts model binding
        /// and is excluded from panel change tracking.
        /// </summary>
        [ForeignKey("CameraIntegrator")]
        [DataMember]
        [Bindable(false)]
        [SupportsModelBinding()]
        [IgnorePanelChange]
        [Column("CameraIntegratorId")]
        public int? CameraIntegratorId { get; set; }

        /// <summary>
        /// Navigation for the owning panel; it has no DataMember, so only ParentPanelId is
        /// serialized.
        /// </summary>
        [Bindable(false)]
        public HardwarePanel ParentPanel { get; set; }

        /// <summary>
        /// Required key to the owning panel; GetPartitionId reads the partition through this value.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [ForeignKey("ParentPanel")]
        [DataMember]
        [Bindable(false)]
        [FieldDescription(typeof(InputInfo), "Door_ParentPanelId_Description")]
        [PlaceHolder(typeof(InputInfo), "Door_ParentPanelId_PlaceHolder")]
        [Display(Name = "Door_ParentPanelId_Label", ResourceType = typeof(InputInfo))]
        public int ParentPanelId { get; set; }

        [Bindable(false)]
        [IgnorePanelChange]
        public Customer Customer { get; set; }

        /// <summary>
        /// Required key to the owning customer; the public constructor sets only the Customer
        /// navigation, so this stays 0 until EF Core fills it in from that navigation when tracking
        /// or saving.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [System.ComponentModel.DisplayName("Customer")]
        [ForeignKey("Customer")]
        [DataMember]
        [Bindable(false)]
        [IgnorePanelChange]
        public int CustomerId { get; set; }

        /// <summary>
        /// Collection side of CameraAssociation.Door; both constructors set it to an empty list so
        /// it is never null on a newly built door.
        /// </summary>
        [Bindable(false)]
        [IgnorePanelChange]
        [InverseProperty("Door")]
        public ICollection<CameraAssociation> Associations { get; set; }

        /// <summary>
        /// Has no ForeignKey attribute; EF Core pairs it with AlarmPartition by naming convention,
        /// and null means no alarm partition.
        /// </summary>
        [Bindable(false)]
        [SupportsModelBinding()]
        [DataMember]
        public int? AlarmPartitionId { get; set; }

        [Bindable(false)]
        public Alarm.AlarmPartition? AlarmPartition { get; set; }

        /// <summary>
        /// Starts as an empty list and is left out of both serializers.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        public List<Tag> Tags { get; set; } = new List<Tag>();

        /// <summary>
        /// Sets Customer, Name and Description; Id, CustomerId and ParentPanelId keep their
        /// defaults until assigned or filled in by EF Core.
        /// </summary>
        public DoorBase(Customer customer, string name, string description)
        {
            Customer = customer;
            Name = name;
            Description = description;

            Associations = new List<CameraAssociation>();
        }

        /// <summary>
        /// Parameterless constructor for EF Core and subclasses; it initializes only Associations.
        /// </summary>
        protected DoorBase()
        {
            Associations = new List<CameraAssociation>();
        }
    }
}
