/*
 * Defines the stored record for one card reader on a hardware panel: its validated settings, its
 * links to panel actions, doors, an elevator, access groups and a customer, and its soft-delete
 * and concurrency columns. Data annotations drive both EF Core mapping and input validation. Form
 * input reaches only the members that are marked for model binding. The constructors always end by
 * calling SetDefaults. GetPartitionId reads the partition through the parent panel row, and
 * AffectsChanges reports that any change to a reader affects the whole controller.
 */
using CommonValidators;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using ProtectorNet;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Lang;
using ProtectorNet.ModelBinder;
using ProtectorNet.PanelChangeTracker;
using ProtectorNet.Utilities;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using Display = System.ComponentModel.DataAnnotations.DisplayAttribute;


namespace ProtectorNet.Db
{

    /// <summary>
    /// Because the class carries DataContract, both DataContractSerializer and Json.NET serialize
    /// only the members marked DataMember, so TimeStamp, the door and elevator links and the
    /// unmarked navigations never appear in serialized output.
    /// </summary>
    [Serializable]
    [DataContract]
    public class Reader : IDisplayable, ISoftDeletable, IBelongToACustomer, IAmVersioned, ISupportDefaultValues, IActor, IAffectPanelChanges, IBelongToAPartitionIndirectly, IBelongToPanel<HardwarePanel>
    {
        /// <summary>
        /// This is the primary key, and Bindable(false) keeps it out of bound form input, so a
        /// posted form cannot retarget another row.
        /// </summary>
        [Key]
        [DataMember]
        [Bindable(false)]
        public int Id { get; set; }

        /// <summary>
        /// A name must be 2 to 60 characters long and may not contain any of the listed characters.
        /// The list includes the comma, which the Description rule below allows. The
        /// IgnorePanelChange mark excludes this property from panel change tracking.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [StringLength(60, MinimumLength = 2, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [FieldDescription(typeof(InputInfo), "Reader_Name_Description")]
        [PlaceHolder(typeof(InputInfo), "Reader_Name_PlaceHolder")]
        [@Display(Name = "Reader_Name_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding]
        [MayNotContainValidator(new[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
        [ProtectorNet.PanelChangeTracker.IgnorePanelChange]
        public string? Name { get; set; }

        /// <summary>
        /// The description is optional and limited to 255 characters. Its character list matches
        /// Name's except that it allows the comma.
        /// </summary>
        [StringLength(255, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [FieldDescription(typeof(InputInfo), "Reader_Description_Description")]
        [PlaceHolder(typeof(InputInfo), "Reader_Description_PlaceHolder")]
        [@Display(Name = "Reader_Description_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding]
        [MayNotContainValidator(new[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~' })]
        [ProtectorNet.PanelChangeTracker.IgnorePanelChange]
        public string? Description { get; set; }

        /// <summary>
        /// This value must lie between 100 and 10000 and defaults to 5000, with the unit given as
        /// milliseconds. Because it is an int, Required can never fail, so the Range check is what
        /// rejects bad input.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [Range(100, 10000, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [DefaultValue(5000)]
        [UnitType(UnitTypes.ms, 100, 100), FieldDescription(typeof(InputInfo), "Reader_KeyPadInterval_Description")]
        [PlaceHolder(typeof(InputInfo), "Reader_KeyPadInterval_PlaceHolder")]
        [@Display(Name = "Reader_KeyPadInterval_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding]
        public int KeyPadInterval { get; set; }

        /// <summary>
        /// The back-to-back interference interval is limited to 500 through 5000 with a default of
        /// 2000. Being inside both limits, that default passes validation on a freshly constructed
        /// reader.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [Range(500, 5000, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [UnitType(UnitTypes.ms, 100, 100)]
        [DefaultValue(2000)]
        [FieldDescription(typeof(InputInfo), "Reader_BackToBackInterferenceInterval_Description")]
        [PlaceHolder(typeof(InputInfo), "Reader_BackToBackInterferenceInterval_PlaceHolder")]
        [@Display(Name = "Reader_BackToBackInterferenceInterval_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding]
        public int BackToBackInterferenceInterval { get; set; } // B2B Interference Interval

        /// <summary>
        /// The 0 to 255 range means the value always fits in a single byte. It is marked
        /// Bindable(false) and lacks SupportsModelBinding, so it is not meant to be taken from form
        /// input.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [Range(0, 255, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [Bindable(false), DefaultValue(0)]
        [FieldDescription(typeof(InputInfo), "Reader_BitField_Description")]
        [PlaceHolder(typeof(InputInfo), "Reader_BitField_PlaceHolder")]
        [@Display(Name = "Reader_BitField_Label", ResourceType = typeof(InputInfo))]
        public int BitField { get; set; }

        /// <summary>
        /// The reader's position on its panel. The range admits 16 positions, 0 through 15. It is
        /// not bindable, so the position is set by code, as the constructors do.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [Range(0, 15, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [Bindable(false)]
        [FieldDescription(typeof(InputInfo), "Reader_IndexOnPanel_Description")]
        [PlaceHolder(typeof(InputInfo), "Reader_IndexOnPanel_PlaceHolder")]
        [@Display(Name = "Reader_IndexOnPanel_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding]
        public int IndexOnPanel { get; set; }

        /// <summary>
        /// Soft deletion is derived, not stored: a reader counts as deleted once DeletedOn has a
        /// value, and clearing DeletedOn restores it. The flag is neither mapped nor serialized.
        /// </summary>
        [NotMapped]
        [IgnoreDataMember]
        [JsonIgnore]
        public bool Deleted => DeletedOn != null;

        /// <summary>
        /// A null value marks a live row; a timestamp marks a soft-deleted one.
        /// </summary>
        [DataMember]
        [Bindable(false)]
        public DateTime? DeletedOn { get; set; }

        /// <summary>
        /// This navigation and the five ReaderTSAction navigations below each pair with a nullable
        /// foreign key named through ForeignKey. Each link is therefore optional, and a null id
        /// means no action is attached. Unlike most other navigations here, these are serialized.
        /// </summary>
        [DataMember]
        public PanelAction ReaderAction { get; set; }
        /// <summary>
        /// Only the id is bound from input. The navigation itself is loaded or fixed up by EF Core
        /// from this key.
        /// </summary>
        [Bindable(false)]
        [ForeignKey("ReaderAction")]
        [SupportsModelBinding]
        public int? ReaderActionId { get; set; }
        /// <summary>
        /// This and the ReaderTSAction1 through ReaderTSAction4 links below follow the same pattern
        /// as ReaderAction, giving six independent optional action links, numbered 0 through 4 for
        /// the TS set.
        /// </summary>
        [DataMember]
        public PanelAction ReaderTSAction0 { get; set; }

        [Bindable(false)]
        [ForeignKey("ReaderTSAction0")]
        [SupportsModelBinding]
        public int? ReaderTSAction0Id { get; set; }
        [DataMember]
        public PanelAction ReaderTSAction1 { get; set; }

        [Bindable(false)]
        [ForeignKey("ReaderTSAction1")]
        [SupportsModelBinding]
        public int? ReaderTSAction1Id { get; set; }
        [DataMember]
        public PanelAction ReaderTSAction2 { get; set; }

        [Bindable(false)]
        [ForeignKey("ReaderTSAction2")]
        [SupportsModelBinding]
        public int? ReaderTSAction2Id { get; set; }
        [DataMember]
        public PanelAction ReaderTSAction3 { get; set; }

        [Bindable(false)]
        [ForeignKey("ReaderTSAction3")]
        [SupportsModelBinding]
        public int? ReaderTSAction3Id { get; set; }
        [DataMember]
        public PanelAction ReaderTSAction4 { get; set; }

        [Bindable(false)]
        [ForeignKey("ReaderTSAction4")]
        [SupportsModelBinding]
        public int? ReaderTSAction4Id { get; set; }

        /// <summary>
        /// An unmapped, unserialized enum view over SpecialActionCode0Val. Model binding and
        /// display use this typed property, while the byte property holds the stored and serialized
        /// value. Slots 1 through 4 repeat this pairing.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [IgnoreDataMember]
        [JsonIgnore]
        [NotMapped]
        [FieldDescription(typeof(InputInfo), "Reader_SpecialActionCode0_Description")]
        [PlaceHolder(typeof(InputInfo), "Reader_SpecialActionCode0_PlaceHolder")]
        [@Display(Name = "Reader_SpecialActionCode0_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding]
        public ReaderSpecialActionCode SpecialActionCode0
        {
            // Reading casts the stored byte to the enum, and writing casts the enum back to a
            // byte, so both properties always reflect the same column.
            get => (ReaderSpecialActionCode) SpecialActionCode0Val;
            set => SpecialActionCode0Val = (byte) value;
        }

        /// <summary>
        /// The mapped member behind SpecialActionCode0, stored in the column named
        /// SpecialActionCode0. Its default is byte.MaxValue, so on a new reader the enum view
        /// yields whichever ReaderSpecialActionCode has that value.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [DefaultValue(byte.MaxValue)]
        [Column("SpecialActionCode0")]
        [Bindable(false)]
        [FieldDescription(typeof(InputInfo), "Reader_SpecialActionCode0_Description")]
        [PlaceHolder(typeof(InputInfo), "Reader_SpecialActionCode0_PlaceHolder")]
        [@Display(Name = "Reader_SpecialActionCode0_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding]
        public byte SpecialActionCode0Val { get; set; }

        /// <summary>
        /// The stored byte behind SpecialActionCode1. It uses the column SpecialActionCode1 and the
        /// same byte.MaxValue default as slot 0.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [DefaultValue(byte.MaxValue)]
        [Column("SpecialActionCode1")]
        [Bindable(false)]
        [FieldDescription(typeof(InputInfo), "Reader_SpecialActionCode1_Description")]
        [PlaceHolder(typeof(InputInfo), "Reader_SpecialActionCode1_PlaceHolder")]
        [@Display(Name = "Reader_SpecialActionCode1_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding]
        public byte SpecialActionCode1Val { get; set; }

        /// <summary>
        /// The enum view of SpecialActionCode1Val, kept out of the database and out of serialized
        /// output.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [IgnoreDataMember]
        [JsonIgnore]
        [NotMapped]
        [FieldDescription(typeof(InputInfo), "Reader_SpecialActionCode1_Description")]
        [PlaceHolder(typeof(InputInfo), "Reader_SpecialActionCode1_PlaceHolder")]
        [@Display(Name = "Reader_SpecialActionCode1_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding]
        public ReaderSpecialActionCode SpecialActionCode1
        {
            get => (ReaderSpecialActionCode) SpecialActionCode1Val;
            set => SpecialActionCode1Val = (byte) value;
        }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [DefaultValue(byte.MaxValue)]
        [Column("SpecialActionCode2")]
        [Bindable(false)]
        [FieldDescription(typeof(InputInfo), "Reader_SpecialActionCode2_Description")]
        [PlaceHolder(typeof(InputInfo), "Reader_SpecialActionCode2_PlaceHolder")]
        [@Display(Name = "Reader_SpecialActionCode2_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding]
        public byte SpecialActionCode2Val { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [IgnoreDataMember]
        [JsonIgnore]
        [NotMapped]
        [FieldDescription(typeof(InputInfo), "Reader_SpecialActionCode2_Description")]
        [PlaceHolder(typeof(InputInfo), "Reader_SpecialActionCode2_PlaceHolder")]
        [@Display(Name = "Reader_SpecialActionCode2_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding]
        public ReaderSpecialActionCode SpecialActionCode2
        {
            get => (ReaderSpecialActionCode) SpecialActionCode2Val;
            set => SpecialActionCode2Val = (byte) value;
        }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [DefaultValue(byte.MaxValue)]
        [Column("SpecialActionCode3")]
        [Bindable(false)]
        [FieldDescription(typeof(InputInfo), "Reader_SpecialActionCode3_Description")]
        [PlaceHolder(typeof(InputInfo), "Reader_SpecialActionCode3_PlaceHolder")]
        [@Display(Name = "Reader_SpecialActionCode3_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding]
        public byte SpecialActionCode3Val { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [IgnoreDataMember]
        [JsonIgnore]
        [NotMapped]
        [FieldDescription(typeof(InputInfo), "Reader_SpecialActionCode3_Description")]
        [PlaceHolder(typeof(InputInfo), "Reader_SpecialActionCode3_PlaceHolder")]
        [@Display(Name = "Reader_SpecialActionCode3_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding]
        public ReaderSpecialActionCode SpecialActionCode3
        {
            get => (ReaderSpecialActionCode) SpecialActionCode3Val;
            set => SpecialActionCode3Val = (byte) value;
        }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [DefaultValue(byte.MaxValue)]
        [Column("SpecialActionCode4")]
        [Bindable(false)]
        [FieldDescription(typeof(InputInfo), "Reader_SpecialActionCode4_Description")]
        [PlaceHolder(typeof(InputInfo), "Reader_SpecialActionCode4_PlaceHolder")]
        [@Display(Name = "Reader_SpecialActionCode4_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding]
        public byte SpecialActionCode4Val { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [IgnoreDataMember]
        [JsonIgnore]
        [NotMapped]
        [FieldDescription(typeof(InputInfo), "Reader_SpecialActionCode4_Description")]
        [PlaceHolder(typeof(InputInfo), "Reader_SpecialActionCode4_PlaceHolder")]
        [@Display(Name = "Reader_SpecialActionCode4_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding]
        public ReaderSpecialActionCode SpecialActionCode4
        {
            get => (ReaderSpecialActionCode) SpecialActionCode4Val;
            set => SpecialActionCode4Val = (byte) value;
        }

        /// <summary>
        /// The row version acts as EF Core's concurrency token. An update or delete whose stored
        /// version no longer matches affects no row and raises DbUpdateConcurrencyException. It has
        /// no DataMember, so it is not serialized.
        /// </summary>
        [Timestamp]
        [ConcurrencyCheck]
        public byte[]? TimeStamp { get; set; }
        /// <summary>
        /// This flag and the keypad and back-to-back filter flags below all default to false, and
        /// all three are both bindable and serialized.
        /// </summary>
        [DisplayName("Enable Triple Swipe")]
        [DefaultValue(false)]
        [FieldDescription(typeof(InputInfo), "Reader_TripleSwipeEnabled_Description")]
        [PlaceHolder(typeof(InputInfo), "Reader_TripleSwipeEnabled_PlaceHolder")]
        [@Display(Name = "Reader_TripleSwipeEnabled_Label", ResourceType = typeof(InputInfo))]
        [DataMember]
        [SupportsModelBinding]
        public bool TripleSwipeEnabled { get; set; }
        [DisplayName("Enable Keypad")]
        [DefaultValue(false)]
        [FieldDescription(typeof(InputInfo), "Reader_KeypadEnabled_Description")]
        [PlaceHolder(typeof(InputInfo), "Reader_KeypadEnabled_PlaceHolder")]
        [@Display(Name = "Reader_KeypadEnabled_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding]
        [DataMember]
        public bool KeypadEnabled { get; set; }
        [DisplayName("Enable B2B Filter")]
        [DefaultValue(false)]
        [FieldDescription(typeof(InputInfo), "Reader_BackToBackFilterEnabled_Description")]
        [PlaceHolder(typeof(InputInfo), "Reader_BackToBackFilterEnabled_PlaceHolder")]
        [@Display(Name = "Reader_BackToBackFilterEnabled_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding]
        [DataMember]
        public bool BackToBackFilterEnabled { get; set; }
        /// <summary>
        /// Not mapped but serialized, so an area id travels with the serialized reader without
        /// being stored in the reader's table.
        /// </summary>
        [NotMapped]
        [DataMember]
        public int? AreaId { get; set; }
        /// <summary>
        /// The same-card filter interval may be 0 through 25000 and defaults to 0, the lowest value
        /// it accepts.
        /// </summary>
        [DefaultValue(0)]
        [SupportsModelBinding]
        [DataMember]
        [Range(0, 25000, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
        [UnitType(UnitTypes.ms, 100, 100)]
        public int SameCardFilterInterval {get;set;}
        /// <summary>
        /// The reader input interval may be 2000 through 25000, so unlike SameCardFilterInterval it
        /// cannot be set to zero. Its default is 5000.
        /// </summary>
        [DefaultValue(5000)]
        [SupportsModelBinding]
        [DataMember]
        [Range(2000, 25000, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
        [UnitType(UnitTypes.ms, 100, 100)]
        public int ReaderInputInterval {get;set;}
        [DefaultValue(false)]
        [DataMember]
        [SupportsModelBinding]
        public bool UserActionDisable { get; set; }
        /// <summary>
        /// Unlike the other flags in this group, this one defaults to true.
        /// </summary>
        [DefaultValue(true)]
        [DataMember]
        [SupportsModelBinding]
        [FieldDescription(typeof(InputInfo), "Reader_ReaderActionValidUserOnly_Description")]
        public bool ReaderActionValidUserOnly { get; set; }
        [DefaultValue(false)]
        [DataMember]
        [SupportsModelBinding]
        [FieldDescription(typeof(InputInfo), "Reader_BlockKeypadAfter5Attempts_Description")]
        public bool BlockKeypadAfter5Attempts { get; set; }
        /// <summary>
        /// The OSDP address is optional. DataAnnotations checks skip a null value, so the 1 to 16
        /// range applies only when an address is given.
        /// </summary>
        [DataMember]
        [SupportsModelBinding]
        [Range(1, 16, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
        public int? OSDPAddress { get; set; }

        [DefaultValue(false)]
        [DataMember]
        [SupportsModelBinding]
        public bool OSDPEncryptedDataOnly { get; set; }

        [DefaultValue(ReaderSamplingMode.Default)]
        [DataMember]
        [SupportsModelBinding]
        public ReaderSamplingMode SamplingMode { get; set; }

        /// <summary>
        /// The action a POE panel's reader runs, stored as the POEReaderAction column; no action
        /// (255) by default.
        /// </summary>
        [DefaultValue(ReaderSpecialActionCode.Do_nothing)]
        [DataMember]
        [SupportsModelBinding]
        public ReaderSpecialActionCode POEReaderAction { get; set; }

        
        /// <summary>
        /// The owning panel, typed as HardwarePanel so that both door and elevator panels fit, as
        /// the two constructors show. It is excluded from serialization, so only ParentPanelId
        /// travels.
        /// </summary>
        [IgnoreDataMember, JsonIgnore]
        [Bindable(false)]
        public virtual HardwarePanel ParentPanel { get; set; }

        /// <summary>
        /// The foreign key for ParentPanel. It is not bindable, so a reader cannot be moved to
        /// another panel through form input.
        /// </summary>
        [DisplayName("ParentPanel")]
        [ForeignKey("ParentPanel")]
        [DataMember]
        [FieldDescription(typeof(InputInfo), "Reader_ParentPanelId_Description")]
        [PlaceHolder(typeof(InputInfo), "Reader_ParentPanelId_PlaceHolder")]
        [@Display(Name = "Reader_ParentPanelId_Label", ResourceType = typeof(InputInfo))]
        [Bindable(false)]
        public int ParentPanelId { get; set; }


        /// <summary>
        /// Two InverseProperty links point to DoorBase. They tell EF Core which reader property on
        /// the door, InsideReader or OutsideReader, each link pairs with, since both relationships
        /// join the same two types.
        /// </summary>
        [InverseProperty("InsideReader")]
        public virtual DoorBase? InsideDoor { get; set; }

        [InverseProperty("OutsideReader")]
        public virtual DoorBase? OutsideDoor { get; set; }

        /// <summary>
        /// This link has no InverseProperty and no DataMember, so it is mapped by convention and
        /// left out of serialized output.
        /// </summary>
        public virtual Elevator? Elevator { get; set; }

        /// <summary>
        /// These are the reader's assignments to groups. Every constructor sets this list to empty,
        /// so it is never null on a newly constructed reader.
        /// </summary>
        [IgnoreDataMember, JsonIgnore]
        [Bindable(false)]
        public virtual ICollection<APGReaderAssignment> AssignedToGroups { get; set; }

        [IgnoreDataMember, JsonIgnore]
        [Bindable(false)]
        public virtual Customer Customer { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DisplayName("Customer")]
        [ForeignKey("Customer")]
        [DataMember]
        [Bindable(false)]
        public int CustomerId { get; set; }

        /// <summary>
        /// This collection of panel actions is never initialized here, so on a constructed reader
        /// it stays null until EF Core loads or fixes it up.
        /// </summary>
        [IgnoreDataMember, JsonIgnore]
        [Bindable(false)]
        public virtual ICollection<UserReaderPanelAction> PanelActions { get; set; }

        /// <summary>
        /// Reads the partition from the database through ParentPanelId rather than from the
        /// ParentPanel navigation, so it works when the panel is not loaded. FirstOrDefaultAsync
        /// returns 0 when no panel row matches, as for an unsaved reader whose ParentPanelId is
        /// still 0.
        /// </summary>
        public async Task<int> GetPartitionId(MainDatabaseContext dbContext)
            => await dbContext.Panels.Where(a => a.Id == ParentPanelId).Select(a => a.PartitionId).FirstOrDefaultAsync();

        /// <summary>
        /// Builds a reader for a door panel. Only the navigations are assigned, so ParentPanelId
        /// and CustomerId stay 0 until EF Core fills them from Customer and ParentPanel when the
        /// entity is tracked and saved.
        /// </summary>
        public Reader(Customer customer, DoorPanel panel, string? name, string? description, int indexOnPanel)
        {
            Customer = customer;
            // A DoorPanel fits here because ParentPanel is typed as HardwarePanel.
            ParentPanel = panel;
            IndexOnPanel = indexOnPanel;
            Name = name;
            AssignedToGroups = new List<APGReaderAssignment>();
            Description = description;
            // SetDefaults runs after the assignments above, so any property it assigns overrides
            // the values just set.
            SetDefaults();
        }

        /// <summary>
        /// The elevator panel counterpart of the door panel constructor, with the same steps in the
        /// same order, including SetDefaults last.
        /// </summary>
        public Reader(Customer customer, ElevatorPanel panel, string? name, string? description, int indexOnPanel)
        {
            Customer = customer;
            ParentPanel = panel;
            IndexOnPanel = indexOnPanel;
            Name = name;
            AssignedToGroups = new List<APGReaderAssignment>();
            Description = description;
            SetDefaults();
        }

        /// <summary>
        /// The argument-free constructor still creates the group list and applies defaults, so
        /// materialized or deserialized readers start from the same defaults as those built in
        /// code.
        /// </summary>
        public Reader()
        {
            AssignedToGroups = new List<APGReaderAssignment>();
            SetDefaults();
        }

        /// <summary>
        /// The work is delegated to DefaultsModelManager.SetToDefaults with this instance. It is
        /// public, so callers can reapply defaults to an existing reader.
        /// </summary>
        public void SetDefaults()
        {
            DefaultsModelManager.SetToDefaults(this);
        }

        /// <summary>
        /// Always returns EntireController, so any change to any reader is reported as affecting
        /// its whole controller. The value is neither mapped nor serialized.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        [NotMapped]
        public PanelChangeAffectsMethod AffectsChanges => PanelChangeAffectsMethod.EntireController;

    }

}
