/*
 * Defines the persisted record for one hardware panel, mapped to the HardwarePanels table, with
 * the attributes that drive validation, model binding, data-contract and JSON serialization, and
 * panel change tracking. Each mode setting is stored in one private byte field and exposed twice.
 * A byte "Val" property is mapped to its database column, and an enum property is not mapped and
 * does the cast, so a write through either one is seen by the other. Validate runs after the
 * attribute checks and adds rules that attributes cannot express: address presence in static mode,
 * an expander count limited by the runtime subclass, and the format of each address field.
 * SetupDefaultRelaysAndInputs fills the input and relay collections with a fixed grid of default
 * points, and only for the models its helper check accepts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using System.Reflection;
using System.Net;
using CommonValidators;
using ProtectorNet.ModelBinder;
using ProtectorNet.CommonActors;
using ProtectorNet.Utilities;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.PanelChangeTracker;

namespace ProtectorNet.Db
{
    /// <summary>
    /// Soft deletion is kept as a date only: Deleted is derived from DeletedOn and never stored.
    /// Because the type implements IValidatableObject, the DataAnnotations Validator calls Validate
    /// only after every property attribute has passed. Errors from Validate therefore appear only
    /// once the attribute errors are gone.
    /// </summary>
    [Serializable]
    [DataContract]
    [Table("HardwarePanels")]
    public class HardwarePanel : IDisplayable, ISoftDeletable, IBelongToACustomer, IAmVersioned, ISupportDefaultValues, IActor, IValidatableObject, IBelongToAPartition, IAffectPanelChanges, IAmAPanel
    {
        /// <summary>
        /// Backing byte for both AesFlag and AesFlagVal, so either property reads and writes the
        /// same value.
        /// </summary>
        private byte _aesFlagVal;

        /// <summary>
        /// Shared by RunningModeVal and RunningMode. The Range(0, 1) check on RunningModeVal
        /// therefore also catches an out-of-range enum written through RunningMode, since both read
        /// this byte.
        /// </summary>
        private byte _runningMode;

        /// <summary>
        /// Shared by LcdBackLightModeVal, which maps to the column, and the LcdBackLightMode enum
        /// view.
        /// </summary>
        private byte _backlightMode;

        /// <summary>
        /// Required cannot fail on a non-nullable bool, because the value is never null, so false
        /// passes validation.
        /// </summary>
        [SupportsModelBinding]
        [Required(ErrorMessageResourceName = nameof(Lang.Validation.AttributeRequired), ErrorMessageResourceType = typeof(Lang.Validation))]
        [DataMember]
        [IgnorePanelChange]
        public bool Installed { get; set; }

        /// <summary>
        /// Computed on every read from three constant flags, so it is the same for every panel. The
        /// ignore attributes keep it out of the database, the data contract and JSON.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        [NotMapped]
        public PanelChangeAffectsMethod AffectsChanges => PanelChangeAffectsMethod.NewAdded 
            | PanelChangeAffectsMethod.NewDeleted 
            | PanelChangeAffectsMethod.NewProperties;

        /// <summary>
        /// Database key. Bindable(false) keeps it out of form binding, so a posted form cannot
        /// change which row is edited.
        /// </summary>
        [Key]
        [DataMember]
        [Bindable(false)]
        public int Id { get; set; }

        /// <summary>
        /// Must be 6 to 60 characters and free of the listed symbols. The list includes the comma,
        /// which the Description list below does not, so "Front, East" fails here but would be
        /// accepted as a description.
        /// </summary>
        [Required(ErrorMessageResourceName = nameof(Lang.Validation.AttributeRequired), ErrorMessageResourceType = typeof(Lang.Validation))]
        [DataMember]
        [StringLength(60, MinimumLength = 6, ErrorMessageResourceName = nameof(Lang.Validation.AttributeStringLength), ErrorMessageResourceType = typeof(Lang.Validation))]
        [MayNotContainValidator(new Char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
        [FieldDescription(typeof(Lang.InputInfo), nameof(Lang.InputInfo.DoorPanel_Name_Description))]
        [PlaceHolder(typeof(Lang.InputInfo), nameof(Lang.InputInfo.DoorPanel_Name_PlaceHolder))]
        [Display(Name = nameof(Lang.InputInfo.DoorPanel_Name_Label), ResourceType = typeof(Lang.InputInfo))]
        [SupportsModelBinding]
        [IgnorePanelChange]
        public string Name { get; set; }

        /// <summary>
        /// At most 64 characters, with no Required and no format check in the shown code, so null,
        /// empty and any text up to that length pass.
        /// </summary>
        [StringLength(64, ErrorMessageResourceName = nameof(Lang.Validation.AttributeStringLength), ErrorMessageResourceType = typeof(Lang.Validation))]
        [DataMember]
        [SupportsModelBinding]
        public string OverrideServerAddress { get; set; }

        /// <summary>
        /// Optional, since there is no Required and the declared default is null. It is limited to
        /// 255 characters and rejects the same symbols as Name except the comma.
        /// </summary>
        [StringLength(255, ErrorMessageResourceName = nameof(Lang.Validation.AttributeStringLength), ErrorMessageResourceType = typeof(Lang.Validation))]
        [DataMember]
        [DefaultValue(null)]
        [MayNotContainValidator(new Char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~' })]
        [FieldDescription(typeof(Lang.InputInfo), nameof(Lang.InputInfo.DoorPanel_Description_Description))]
        [PlaceHolder(typeof(Lang.InputInfo), nameof(Lang.InputInfo.DoorPanel_Description_PlaceHolder))]
        [Display(Name = nameof(Lang.InputInfo.DoorPanel_Description_Label), ResourceType = typeof(Lang.InputInfo))]
        [SupportsModelBinding]
        [IgnorePanelChange]
        public string Description { get; set; }

        /// <summary>
        /// Whole number from 0 to 100 with a declared default of 50. DefaultValueAttribute only
        /// describes a default and does not assign one, so a newly constructed object holds 0 here
        /// until something applies the declared defaults.
        /// </summary>
        [Required(ErrorMessageResourceName = nameof(Lang.Validation.AttributeRequired), ErrorMessageResourceType = typeof(Lang.Validation))]
        [DefaultValue(50)]
        [Range(0, 100, ErrorMessageResourceName = nameof(Lang.Validation.AttributeRange), ErrorMessageResourceType = typeof(Lang.Validation))]
        [DataMember]
        [UnitType(UnitTypes.None)]
        [FieldDescription(typeof(Lang.InputInfo), nameof(Lang.InputInfo.DoorPanel_LcdBackLightDuty_Description))]
        [PlaceHolder(typeof(Lang.InputInfo), nameof(Lang.InputInfo.DoorPanel_LcdBackLightDuty_PlaceHolder))]
        [Display(Name = nameof(Lang.InputInfo.DoorPanel_LcdBackLightDuty_Label), ResourceType = typeof(Lang.InputInfo))]
        [SupportsModelBinding]
        public int LcdBackLightDuty { get; set; }

        /// <summary>
        /// Seconds, limited to 0 through 254. The sensitivity field below allows up to 255, so 255
        /// is rejected here but accepted there.
        /// </summary>
        [Required(ErrorMessageResourceName = nameof(Lang.Validation.AttributeRequired), ErrorMessageResourceType = typeof(Lang.Validation))]
        [DefaultValue(120)]
        [Range(0, 254, ErrorMessageResourceName = nameof(Lang.Validation.AttributeRange), ErrorMessageResourceType = typeof(Lang.Validation))]
        [DataMember]
        [UnitType(UnitTypes.Seconds)]
        [FieldDescription(typeof(Lang.InputInfo), nameof(Lang.InputInfo.DoorPanel_LcdBackLightOnTime_Description))]
        [PlaceHolder(typeof(Lang.InputInfo), nameof(Lang.InputInfo.DoorPanel_LcdBackLightOnTime_PlaceHolder))]
        [Display(Name = nameof(Lang.InputInfo.DoorPanel_LcdBackLightOnTime_Label), ResourceType = typeof(Lang.InputInfo))]
        [SupportsModelBinding]
        public int LcdBackLightOnTime { get; set; }

        /// <summary>
        /// Declared default is true, but as with every DefaultValue in this class the field starts
        /// false unless the defaults are applied elsewhere.
        /// </summary>
        [DataMember]
        [DefaultValue(true)]
        [FieldDescription(typeof(Lang.InputInfo), nameof(Lang.InputInfo.DoorPanel_TamperSensorEnabled_Description))]
        [PlaceHolder(typeof(Lang.InputInfo), nameof(Lang.InputInfo.DoorPanel_TamperSensorEnabled_PlaceHolder))]
        [Display(Name = nameof(Lang.InputInfo.DoorPanel_TamperSensorEnabled_Label), ResourceType = typeof(Lang.InputInfo))]
        [SupportsModelBinding]
        public bool TamperSensorEnabled { get; set; }

        /// <summary>
        /// Accepts 0 through 255, with a declared default of 30.
        /// </summary>
        [Required(ErrorMessageResourceName = nameof(Lang.Validation.AttributeRequired), ErrorMessageResourceType = typeof(Lang.Validation))]
        [DefaultValue(30)]
        [Range(0, 255, ErrorMessageResourceName = nameof(Lang.Validation.AttributeRange), ErrorMessageResourceType = typeof(Lang.Validation))]
        [DataMember]
        [UnitType(UnitTypes.None)]
        [FieldDescription(typeof(Lang.InputInfo), nameof(Lang.InputInfo.DoorPanel_TamperSensorSensitivity_Description))]
        [PlaceHolder(typeof(Lang.InputInfo), nameof(Lang.InputInfo.DoorPanel_TamperSensorSensitivity_PlaceHolder))]
        [Display(Name = nameof(Lang.InputInfo.DoorPanel_TamperSensorSensitivity_Label), ResourceType = typeof(Lang.InputInfo))]
        [SupportsModelBinding]
        public int TamperSensorSensitivity { get; set; }


        /// <summary>
        /// Required on a bool never fails, so this field is in effect optional for validation.
        /// </summary>
        [Required(ErrorMessageResourceName = nameof(Lang.Validation.AttributeRequired), ErrorMessageResourceType = typeof(Lang.Validation))]
        [DefaultValue(true)]
        [DataMember]
        [FieldDescription(typeof(Lang.InputInfo), nameof(Lang.InputInfo.DoorPanel_IntegratedMotionEnabled_Description))]
        [PlaceHolder(typeof(Lang.InputInfo), nameof(Lang.InputInfo.DoorPanel_IntegratedMotionEnabled_PlaceHolder))]
        [Display(Name = nameof(Lang.InputInfo.DoorPanel_IntegratedMotionEnabled_Label), ResourceType = typeof(Lang.InputInfo))]
        [SupportsModelBinding]
        public bool IntegratedMotionEnabled { get; set; }

        /// <summary>
        /// Raw byte mapped to the LcdBackLightMode column, and the form the value takes when bound
        /// and serialized. There is no Range here, so any byte from 0 to 255 passes. The enum twin
        /// then returns it as an enum value even if no named member matches, because a C# cast does
        /// not check.
        /// </summary>
        [Required(ErrorMessageResourceName = nameof(Lang.Validation.AttributeRequired), ErrorMessageResourceType = typeof(Lang.Validation))]
        [DisplayName("LcdBackLightMode")]
        [Column("LcdBackLightMode")]
        [DataMember]
        [FieldDescription(typeof(Lang.InputInfo), nameof(Lang.InputInfo.DoorPanel_LcdBackLightMode_Description))]
        [PlaceHolder(typeof(Lang.InputInfo), nameof(Lang.InputInfo.DoorPanel_LcdBackLightMode_PlaceHolder))]
        [Display(Name = nameof(Lang.InputInfo.DoorPanel_LcdBackLightMode_Label), ResourceType = typeof(Lang.InputInfo))]
        [SupportsModelBinding]
        public byte LcdBackLightModeVal { get => _backlightMode; set => _backlightMode = value; }

        /// <summary>
        /// Enum view over the same byte. It is not mapped, not serialized and ignored by JSON, so
        /// it exists only for code that works with it in memory.
        /// </summary>
        [NotMapped]
        [IgnoreDataMember]
        [JsonIgnore]
        [DefaultValue(LcdBackLightMode.Automatic)]
        [FieldDescription(typeof(Lang.InputInfo), nameof(Lang.InputInfo.DoorPanel_LcdBackLightMode_Description))]
        [PlaceHolder(typeof(Lang.InputInfo), nameof(Lang.InputInfo.DoorPanel_LcdBackLightMode_PlaceHolder))]
        [Display(Name = nameof(Lang.InputInfo.DoorPanel_LcdBackLightMode_Label), ResourceType = typeof(Lang.InputInfo))]
        [SupportsModelBinding]
        public LcdBackLightMode LcdBackLightMode { get => (LcdBackLightMode)_backlightMode; set => _backlightMode = (byte)value; }

        /// <summary>
        /// Mapped to the ConnectionMode column. Its backing field is declared further down, and
        /// that position has no effect on behavior.
        /// </summary>
        [Required(ErrorMessageResourceName = nameof(Lang.Validation.AttributeRequired), ErrorMessageResourceType = typeof(Lang.Validation))]
        [DisplayName("ConnectionMode")]
        [Column("ConnectionMode")]
        [DataMember]
        [FieldDescription(typeof(Lang.InputInfo), nameof(Lang.InputInfo.DoorPanel_ConnectionMode_Description))]
        [PlaceHolder(typeof(Lang.InputInfo), nameof(Lang.InputInfo.DoorPanel_ConnectionMode_PlaceHolder))]
        [Display(Name = nameof(Lang.InputInfo.DoorPanel_ConnectionMode_Label), ResourceType = typeof(Lang.InputInfo))]
        [SupportsModelBinding]
        public byte ConnectionModeVal { get => _connectionMode; set => _connectionMode = value; }

        /// <summary>
        /// ValidateConnectivityOptions reads this property. Only the Static value adds the extra
        /// address requirements, and DHCP, the declared default, adds none.
        /// </summary>
        [NotMapped]
        [IgnoreDataMember]
        [JsonIgnore]
        [DefaultValue(TCPConnectionMode.DHCP)]
        [FieldDescription(typeof(Lang.InputInfo), nameof(Lang.InputInfo.DoorPanel_ConnectionMode_Description))]
        [PlaceHolder(typeof(Lang.InputInfo), nameof(Lang.InputInfo.DoorPanel_ConnectionMode_PlaceHolder))]
        [Display(Name = nameof(Lang.InputInfo.DoorPanel_ConnectionMode_Label), ResourceType = typeof(Lang.InputInfo))]
        [SupportsModelBinding]
        public TCPConnectionMode ConnectionMode { get => (TCPConnectionMode)_connectionMode; set => _connectionMode = (byte)value; }

        /// <summary>
        /// Shared by ConnectionModeVal and ConnectionMode.
        /// </summary>
        private byte _connectionMode;

        /// <summary>
        /// The only byte mode property with a Range, so any stored value other than 0 or 1 fails
        /// attribute validation. For example, RunningModeVal = 2 is rejected before Validate runs.
        /// </summary>
        [Required(ErrorMessageResourceName = nameof(Lang.Validation.AttributeRequired), ErrorMessageResourceType = typeof(Lang.Validation))]
        [DisplayName("RunningMode")]
        [Column("RunningMode")]
        [DataMember]
        [Range(0, 1, ErrorMessageResourceName = nameof(Lang.Validation.AttributeRange), ErrorMessageResourceType = typeof(Lang.Validation))]
        [FieldDescription(typeof(Lang.InputInfo), nameof(Lang.InputInfo.DoorPanel_RunningMode_Description))]
        [PlaceHolder(typeof(Lang.InputInfo), nameof(Lang.InputInfo.DoorPanel_RunningMode_PlaceHolder))]
        [Display(Name = nameof(Lang.InputInfo.DoorPanel_RunningMode_Label), ResourceType = typeof(Lang.InputInfo))]
        [SupportsModelBinding]
        public byte RunningModeVal { get => _runningMode; set => _runningMode = value; }

        /// <summary>
        /// Required on an enum, which is a value type, is never violated, so this attribute adds no
        /// check.
        /// </summary>
        [NotMapped]
        [IgnoreDataMember]
        [JsonIgnore]
        [Required(ErrorMessageResourceName = nameof(Lang.Validation.AttributeRequired), ErrorMessageResourceType = typeof(Lang.Validation))]
        [DefaultValue(HTTPServerRunMode.Disabled)]
        [FieldDescription(typeof(Lang.InputInfo), nameof(Lang.InputInfo.DoorPanel_HTTPServerMode_Description))]
        [PlaceHolder(typeof(Lang.InputInfo), nameof(Lang.InputInfo.DoorPanel_HTTPServerMode_PlaceHolder))]
        [Display(Name = nameof(Lang.InputInfo.DoorPanel_HTTPServerMode_Label), ResourceType = typeof(Lang.InputInfo))]
        [SupportsModelBinding]
        public HTTPServerRunMode HTTPServerMode { get => (HTTPServerRunMode)_httpServerMode; set => _httpServerMode = (byte)value; }

        /// <summary>
        /// Mapped to the HTTPServerMode column and bound in place of the unmapped enum property
        /// above.
        /// </summary>
        [Required(ErrorMessageResourceName = nameof(Lang.Validation.AttributeRequired), ErrorMessageResourceType = typeof(Lang.Validation))]
        [DisplayName("HTTPServerMode")]
        [Column("HTTPServerMode")]
        [DataMember]
        [FieldDescription(typeof(Lang.InputInfo), nameof(Lang.InputInfo.DoorPanel_HTTPServerMode_Description))]
        [PlaceHolder(typeof(Lang.InputInfo), nameof(Lang.InputInfo.DoorPanel_HTTPServerMode_PlaceHolder))]
        [Display(Name = nameof(Lang.InputInfo.DoorPanel_HTTPServerMode_Label), ResourceType = typeof(Lang.InputInfo))]
        [SupportsModelBinding]
        public byte HTTPServerModeVal { get => _httpServerMode; set => _httpServerMode = value; }

        /// <summary>
        /// Shared by HTTPServerModeVal and HTTPServerMode.
        /// </summary>
        private byte _httpServerMode;

        /// <summary>
        /// Reads and writes _runningMode, the same byte that RunningModeVal exposes, so the
        /// Range(0, 1) on that property also governs this enum.
        /// </summary>
        [NotMapped]
        [IgnoreDataMember]
        [JsonIgnore]
        [Required(ErrorMessageResourceName = nameof(Lang.Validation.AttributeRequired), ErrorMessageResourceType = typeof(Lang.Validation))]
        [DefaultValue(PanelRunMode.Regular)]
        [FieldDescription(typeof(Lang.InputInfo), nameof(Lang.InputInfo.DoorPanel_RunningMode_Description))]
        [PlaceHolder(typeof(Lang.InputInfo), nameof(Lang.InputInfo.DoorPanel_RunningMode_PlaceHolder))]
        [Display(Name = nameof(Lang.InputInfo.DoorPanel_RunningMode_Label), ResourceType = typeof(Lang.InputInfo))]
        [SupportsModelBinding]
        public PanelRunMode RunningMode { get => (PanelRunMode)_runningMode; set => _runningMode = (byte)value; }

        [StringLength(15, ErrorMessageResourceName = nameof(Lang.Validation.AttributeStringLength), ErrorMessageResourceType = typeof(Lang.Validation))]
        [DataMember]
        [DefaultValue(null)]
        [FieldDescription(typeof(Lang.InputInfo), nameof(Lang.InputInfo.DoorPanel_PanelIPAddress_Description))]
        [PlaceHolder(typeof(Lang.InputInfo), nameof(Lang.InputInfo.DoorPanel_PanelIPAddress_PlaceHolder))]
        [Display(Name = nameof(Lang.InputInfo.DoorPanel_PanelIPAddress_Label), ResourceType = typeof(Lang.InputInfo))]
        [SupportsModelBinding]
        public string PanelIPAddress { get; set; }

        /// <summary>
        /// Same rules as PanelIPAddress. It is required only in Static mode, and its format is
        /// checked only when it is non-empty.
        /// </summary>
        [StringLength(15, ErrorMessageResourceName = nameof(Lang.Validation.AttributeStringLength), ErrorMessageResourceType = typeof(Lang.Validation))]
        [DataMember]
        [DefaultValue(null)]
        [FieldDescription(typeof(Lang.InputInfo), nameof(Lang.InputInfo.DoorPanel_PanelSubnetMask_Description))]
        [PlaceHolder(typeof(Lang.InputInfo), nameof(Lang.InputInfo.DoorPanel_PanelSubnetMask_PlaceHolder))]
        [Display(Name = nameof(Lang.InputInfo.DoorPanel_PanelSubnetMask_Label), ResourceType = typeof(Lang.InputInfo))]
        [SupportsModelBinding]
        public string PanelSubnetMask { get; set; }

        /// <summary>
        /// Never required by the shown validation, even in Static mode. Its format is checked only
        /// when it is non-empty.
        /// </summary>
        [StringLength(15, ErrorMessageResourceName = nameof(Lang.Validation.AttributeStringLength), ErrorMessageResourceType = typeof(Lang.Validation))]
        [DataMember]
        [DefaultValue(null)]
        [FieldDescription(typeof(Lang.InputInfo), nameof(Lang.InputInfo.DoorPanel_GatewayIPAddress_Description))]
        [PlaceHolder(typeof(Lang.InputInfo), nameof(Lang.InputInfo.DoorPanel_GatewayIPAddress_PlaceHolder))]
        [Display(Name = nameof(Lang.InputInfo.DoorPanel_GatewayIPAddress_Label), ResourceType = typeof(Lang.InputInfo))]
        [SupportsModelBinding]
        public string GatewayIPAddress { get; set; }

        /// <summary>
        /// Same rules as GatewayIPAddress: optional in every mode, with its format checked when it
        /// is non-empty.
        /// </summary>
        [StringLength(15, ErrorMessageResourceName = nameof(Lang.Validation.AttributeStringLength), ErrorMessageResourceType = typeof(Lang.Validation))]
        [DataMember]
        [DefaultValue(null)]
        [FieldDescription(typeof(Lang.InputInfo), nameof(Lang.InputInfo.DoorPanel_DnsIPAddress_Description))]
        [PlaceHolder(typeof(Lang.InputInfo), nameof(Lang.InputInfo.DoorPanel_DnsIPAddress_PlaceHolder))]
        [Display(Name = nameof(Lang.InputInfo.DoorPanel_DnsIPAddress_Label), ResourceType = typeof(Lang.InputInfo))]
        [SupportsModelBinding]
        public string DnsIPAddress { get; set; }

        /// <summary>
        /// Required, with a length of 12 to 16 characters, and also checked by MacAddressValidator.
        /// The constructor copies its macAddress argument here unchanged.
        /// </summary>
        [DataMember]
        [StringLength(16, MinimumLength = 12, ErrorMessageResourceName = nameof(Lang.Validation.AttributeStringLength), ErrorMessageResourceType = typeof(Lang.Validation))]
        [MacAddressValidator]
        [Required(ErrorMessageResourceName = nameof(Lang.Validation.AttributeRequired), ErrorMessageResourceType = typeof(Lang.Validation))]
        [FieldDescription(typeof(Lang.InputInfo), nameof(Lang.InputInfo.DoorPanel_PanelMacAddress_Description))]
        [PlaceHolder(typeof(Lang.InputInfo), nameof(Lang.InputInfo.DoorPanel_PanelMacAddress_PlaceHolder))]
        [Display(Name = nameof(Lang.InputInfo.DoorPanel_PanelMacAddress_Label), ResourceType = typeof(Lang.InputInfo))]
        [SupportsModelBinding]
        public string PanelMacAddress { get; set; }

        [DataMember]
        [SupportsModelBinding]
        public bool AutoFirmwareUpdate { get; set; }

        /// <summary>
        /// Read-only and not mapped. It is true exactly when DeletedOn has a value, so
        /// soft-deleting or restoring a panel means setting or clearing DeletedOn.
        /// </summary>
        [NotMapped]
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

        /// <summary>
        /// Null while the panel is active. Any date marks the panel as deleted through Deleted.
        /// </summary>
        [Bindable(false)]
        public DateTime? DeletedOn { get; set; }

        /// <summary>
        /// Unlike the other enum twins, this one carries DataMember, so the data contract writes
        /// the same byte twice, here and as AesFlagVal. Bindable(false) and the missing
        /// SupportsModelBinding leave form binding to AesFlagVal.
        /// </summary>
        [NotMapped]
        [DataMember]
        [Bindable(false)]
        [DefaultValue(AESMode.Disabled)]
        [FieldDescription(typeof(Lang.InputInfo), nameof(Lang.InputInfo.DoorPanel_AesFlag_Description))]
        [PlaceHolder(typeof(Lang.InputInfo), nameof(Lang.InputInfo.DoorPanel_AesFlag_PlaceHolder))]
        [Display(Name = nameof(Lang.InputInfo.DoorPanel_AesFlag_Label), ResourceType = typeof(Lang.InputInfo))]
        public AESMode AesFlag { get => (AESMode)_aesFlagVal; set => _aesFlagVal = (byte)value; }

        /// <summary>
        /// Mapped to the AesFlag column. Model binding writes the raw byte through this property.
        /// </summary>
        [Required(ErrorMessageResourceName = nameof(Lang.Validation.AttributeRequired), ErrorMessageResourceType = typeof(Lang.Validation))]
        [DisplayName("AesFlag")]
        [Column("AesFlag")]
        [DataMember]
        [FieldDescription(typeof(Lang.InputInfo), nameof(Lang.InputInfo.DoorPanel_AesFlag_Description))]
        [PlaceHolder(typeof(Lang.InputInfo), nameof(Lang.InputInfo.DoorPanel_AesFlag_PlaceHolder))]
        [Display(Name = nameof(Lang.InputInfo.DoorPanel_AesFlag_Label), ResourceType = typeof(Lang.InputInfo))]
        [SupportsModelBinding]
        public byte AesFlagVal { get => _aesFlagVal; set => _aesFlagVal = value; }

        /// <summary>
        /// At most 32 characters. IgnoreDataMember and JsonIgnore keep it out of serialized output,
        /// while the lack of NotMapped means it is still stored in the database.
        /// </summary>
        [StringLength(32, ErrorMessageResourceName = nameof(Lang.Validation.AttributeStringLength), ErrorMessageResourceType = typeof(Lang.Validation))]
        [IgnoreDataMember]
        [JsonIgnore]
        [DefaultValue(null)]
        [FieldDescription(typeof(Lang.InputInfo), nameof(Lang.InputInfo.DoorPanel_AesKey_Description))]
        [PlaceHolder(typeof(Lang.InputInfo), nameof(Lang.InputInfo.DoorPanel_AesKey_PlaceHolder))]
        [Display(Name = nameof(Lang.InputInfo.DoorPanel_AesKey_Label), ResourceType = typeof(Lang.InputInfo))]
        public string AesKey { get; set; }

        /// <summary>
        /// Stored as an int from 0 to 9999, so leading zeros are not kept: a code entered as 0042
        /// is held as 42, and 10000 fails the range check.
        /// </summary>
        [Required(ErrorMessageResourceName = nameof(Lang.Validation.AttributeRequired), ErrorMessageResourceType = typeof(Lang.Validation))]
        [DataMember]
        [Bindable(false)]
        [Range(0, 9999, ErrorMessageResourceName = nameof(Lang.Validation.AttributeRange), ErrorMessageResourceType = typeof(Lang.Validation))]
        [FieldDescription(typeof(Lang.InputInfo), nameof(Lang.InputInfo.DoorPanel_PanelPassword_Description))]
        [PlaceHolder(typeof(Lang.InputInfo), nameof(Lang.InputInfo.DoorPanel_PanelPassword_PlaceHolder))]
        [Display(Name = nameof(Lang.InputInfo.DoorPanel_PanelPassword_Label), ResourceType = typeof(Lang.InputInfo))]
        [SupportsModelBinding]
        public int PanelPassword { get; set; }

        /// <summary>
        /// Row version checked on update by Entity Framework. If the row changed after this entity
        /// was loaded, SaveChanges throws a concurrency exception instead of overwriting the newer
        /// data.
        /// </summary>
        [ConcurrencyCheck]
        [Timestamp]
        public byte[] TimeStamp { get; set; }

        /// <summary>
        /// The constructor fills this from the Identifier of the model it receives.
        /// </summary>
        [DataMember]
        [Required]
        [FieldDescription(typeof(Lang.InputInfo), nameof(Lang.InputInfo.DoorPanel_PanelModel_Description))]
        [Display(Name = nameof(Lang.InputInfo.DoorPanel_PanelModel_Label), ResourceType = typeof(Lang.InputInfo))]
        public string PanelModel { get; set; }

        /// <summary>
        /// At most 32 characters, which matches the 32-octet limit for an 802.11 SSID.
        /// </summary>
        [StringLength(32, ErrorMessageResourceName = nameof(Lang.Validation.AttributeStringLength), ErrorMessageResourceType = typeof(Lang.Validation))]
        [DataMember]
        [FieldDescription(typeof(Lang.InputInfo), nameof(Lang.InputInfo.DoorPanel_WifiSSID_Description))]
        [PlaceHolder(typeof(Lang.InputInfo), nameof(Lang.InputInfo.DoorPanel_WifiSSID_PlaceHolder))]
        [Display(Name = nameof(Lang.InputInfo.DoorPanel_WifiSSID_Label), ResourceType = typeof(Lang.InputInfo))]
        [SupportsModelBinding]
        public string WifiSSID { get; set; }

        /// <summary>
        /// No length limit is shown. It is excluded from the data contract and JSON but still bound
        /// and stored.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        [FieldDescription(typeof(Lang.InputInfo), nameof(Lang.InputInfo.DoorPanel_WifiPassphrase_Description))]
        [PlaceHolder(typeof(Lang.InputInfo), nameof(Lang.InputInfo.DoorPanel_WifiPassphrase_PlaceHolder))]
        [Display(Name = nameof(Lang.InputInfo.DoorPanel_WifiPassphrase_Label), ResourceType = typeof(Lang.InputInfo))]
        [SupportsModelBinding]
        public string WifiPassphrase { get; set; }

        /// <summary>
        /// Required on a bool never fails, and the declared default is false.
        /// </summary>
        [Required(ErrorMessageResourceName = nameof(Lang.Validation.AttributeRequired), ErrorMessageResourceType = typeof(Lang.Validation))]
        [DataMember]
        [DefaultValue(false)]
        [FieldDescription(typeof(Lang.InputInfo), nameof(Lang.InputInfo.DoorPanel_WifiDisablePowerSaving_Description))]
        [PlaceHolder(typeof(Lang.InputInfo), nameof(Lang.InputInfo.DoorPanel_WifiDisablePowerSaving_PlaceHolder))]
        [Display(Name = nameof(Lang.InputInfo.DoorPanel_WifiDisablePowerSaving_Label), ResourceType = typeof(Lang.InputInfo))]
        [SupportsModelBinding]
        public bool WifiDisablePowerSaving { get; set; }

        [Required(ErrorMessageResourceName = nameof(Lang.Validation.AttributeRequired), ErrorMessageResourceType = typeof(Lang.Validation))]
        [DataMember]
        [DefaultValue(false)]
        [FieldDescription(typeof(Lang.InputInfo), nameof(Lang.InputInfo.DoorPanel_WifiHiddenSSID_Description))]
        [PlaceHolder(typeof(Lang.InputInfo), nameof(Lang.InputInfo.DoorPanel_WifiHiddenSSID_PlaceHolder))]
        [Display(Name = nameof(Lang.InputInfo.DoorPanel_WifiHiddenSSID_Label), ResourceType = typeof(Lang.InputInfo))]
        [SupportsModelBinding]
        public bool WifiHiddenSSID { get; set; }

        /// <summary>
        /// Mapped to the WifiNetworkType column and shares _wifiNetworkType with the enum property
        /// below.
        /// </summary>
        [Required(ErrorMessageResourceName = nameof(Lang.Validation.AttributeRequired), ErrorMessageResourceType = typeof(Lang.Validation))]
        [DisplayName("WifiNetworkType")]
        [Column("WifiNetworkType")]
        [DataMember]
        [FieldDescription(typeof(Lang.InputInfo), nameof(Lang.InputInfo.DoorPanel_WifiNetworkType_Description))]
        [PlaceHolder(typeof(Lang.InputInfo), nameof(Lang.InputInfo.DoorPanel_WifiNetworkType_PlaceHolder))]
        [Display(Name = nameof(Lang.InputInfo.DoorPanel_WifiNetworkType_Label), ResourceType = typeof(Lang.InputInfo))]
        [SupportsModelBinding]
        public byte WifiNetworkTypeVal { get => _wifiNetworkType; set => _wifiNetworkType = value; }

        /// <summary>
        /// Unmapped enum view of _wifiNetworkType, with a declared default of Infrastructure.
        /// </summary>
        [NotMapped]
        [IgnoreDataMember]
        [JsonIgnore]
        [DefaultValue(WifiNetworkType.Infrastructure)]
        [FieldDescription(typeof(Lang.InputInfo), nameof(Lang.InputInfo.DoorPanel_WifiNetworkType_Description))]
        [PlaceHolder(typeof(Lang.InputInfo), nameof(Lang.InputInfo.DoorPanel_WifiNetworkType_PlaceHolder))]
        [Display(Name = nameof(Lang.InputInfo.DoorPanel_WifiNetworkType_Label), ResourceType = typeof(Lang.InputInfo))]
        [SupportsModelBinding]
        public WifiNetworkType WifiNetworkType { get => (WifiNetworkType)_wifiNetworkType; set => _wifiNetworkType = (byte)value; }

        /// <summary>
        /// Mapped to the WifiSecurityType column and shares _wifiSecurityType with the enum
        /// property below.
        /// </summary>
        [Required(ErrorMessageResourceName = nameof(Lang.Validation.AttributeRequired), ErrorMessageResourceType = typeof(Lang.Validation))]
        [DisplayName("WifiSecurityType")]
        [Column("WifiSecurityType")]
        [DataMember]
        [FieldDescription(typeof(Lang.InputInfo), nameof(Lang.InputInfo.DoorPanel_WifiSecurityType_Description))]
        [PlaceHolder(typeof(Lang.InputInfo), nameof(Lang.InputInfo.DoorPanel_WifiSecurityType_PlaceHolder))]
        [Display(Name = nameof(Lang.InputInfo.DoorPanel_WifiSecurityType_Label), ResourceType = typeof(Lang.InputInfo))]
        [SupportsModelBinding]
        public byte WifiSecurityTypeVal { get => _wifiSecurityType; set => _wifiSecurityType = value; }

        /// <summary>
        /// Unmapped enum view of _wifiSecurityType, with a declared default of WPA2Personal.
        /// </summary>
        [NotMapped]
        [IgnoreDataMember]
        [JsonIgnore]
        [DefaultValue(WifiSecurityType.WPA2Personal)]
        [FieldDescription(typeof(Lang.InputInfo), nameof(Lang.InputInfo.DoorPanel_WifiSecurityType_Description))]
        [PlaceHolder(typeof(Lang.InputInfo), nameof(Lang.InputInfo.DoorPanel_WifiSecurityType_PlaceHolder))]
        [Display(Name = nameof(Lang.InputInfo.DoorPanel_WifiSecurityType_Label), ResourceType = typeof(Lang.InputInfo))]
        [SupportsModelBinding]
        public WifiSecurityType WifiSecurityType { get => (WifiSecurityType)_wifiSecurityType; set => _wifiSecurityType = (byte)value; }

        /// <summary>
        /// Backing byte for WifiSecurityTypeVal and WifiSecurityType.
        /// </summary>
        private byte _wifiSecurityType;

        /// <summary>
        /// Backing byte for WifiNetworkTypeVal and WifiNetworkType.
        /// </summary>
        private byte _wifiNetworkType;

        /// <summary>
        /// Has no SupportsModelBinding and carries IgnorePanelChange, as do LastConnectDate and
        /// FirmwareOutOfDate below.
        /// </summary>
        [DataMember]
        [IgnorePanelChange]
        public string LastFirmwareVersion { get; set; }

        [DataMember]
        [IgnorePanelChange]
        public DateTime? LastConnectDate { get; set; }

        [DataMember]
        [IgnorePanelChange]
        public bool FirmwareOutOfDate { get; set; }

        /// <summary>
        /// Paired with the card format fields that follow, which are one enum per card bit length
        /// from 26 to 75, each with its own declared default.
        /// </summary>
        [DataMember]
        [SupportsModelBinding]
        [DefaultValue(false)]
        public bool OverrideSitesCardFormats { get; set; }

        [DataMember]
        [SupportsModelBinding]
        [DefaultValue(CardFormat26Bit.HIDStandard)]
        public CardFormat26Bit CardFormat26Bit { get; set; }

        [DataMember]
        [SupportsModelBinding]
        [DefaultValue(CardFormat32Bit.Kantech)]
        public CardFormat32Bit CardFormat32Bit { get; set; }

        [DataMember]
        [SupportsModelBinding]
        [DefaultValue(CardFormat33Bit.DSX)]
        public CardFormat33Bit CardFormat33Bit { get; set; }

        [DataMember]
        [SupportsModelBinding]
        [DefaultValue(CardFormat34Bit.HID)]
        public CardFormat34Bit CardFormat34Bit { get; set; }

        [DataMember]
        [SupportsModelBinding]
        [DefaultValue(CardFormat35Bit.XceedID)]
        public CardFormat35Bit CardFormat35Bit { get; set; }

        [DataMember]
        [SupportsModelBinding]
        [DefaultValue(CardFormat36Bit.KeyscanIndala)]
        public CardFormat36Bit CardFormat36Bit { get; set; }

        [DataMember]
        [SupportsModelBinding]
        [DefaultValue(CardFormat37Bit.XceedID)]
        public CardFormat37Bit CardFormat37Bit { get; set; }

        [DataMember]
        [SupportsModelBinding]
        [DefaultValue(CardFormat39Bit.KantechXSF)]
        public CardFormat39Bit CardFormat39Bit { get; set; }

        [DataMember]
        [SupportsModelBinding]
        [DefaultValue(CardFormat56Bit.HID)]
        public CardFormat56Bit CardFormat56Bit { get; set; }

        [DataMember]
        [SupportsModelBinding]
        [DefaultValue(CardFormat75Bit.CAC)]
        public CardFormat75Bit CardFormat75Bit { get; set; }

        /// <summary>
        /// Carries IgnorePanelChange and has no SupportsModelBinding. It is separate from the
        /// configured PanelIPAddress.
        /// </summary>
        [DataMember]
        [IgnorePanelChange]
        public string LastKnownIPAddress { get; set; }

        /// <summary>
        /// Carries IgnorePanelChange while remaining model-bound, as does
        /// SuppressInvalidCardFormatEvents below.
        /// </summary>
        [DataMember]
        [IgnorePanelChange]
        [SupportsModelBinding]
        public bool SuppressUnknownCardFormatEvents { get; set; }

        [DataMember]
        [IgnorePanelChange]
        [SupportsModelBinding]
        public bool SuppressInvalidCardFormatEvents { get; set; }

        [DataMember]
        [SupportsModelBinding]
        public bool ContinuousHeldOpenBuzzer { get; set; }

        /// <summary>
        /// The panel's board family; 0 (none of the listed families) unless set.
        /// </summary>
        [DataMember]
        [SupportsModelBinding]
        public ClearpassBoardFamily FamilyType { get; set; }

        /// <summary>
        /// Range(-1, 1) compares the enum's underlying number, so only -1, 0 and 1 pass, with 0 as
        /// the declared default.
        /// </summary>
        [DataMember]
        [SupportsModelBinding]
        [DefaultValue(0)]
        [Range(-1, 1)]
        public PanelUpdatePriority UpdatePriority { get; set; }

        /// <summary>
        /// Declared default is true and the field carries IgnorePanelChange, as Installed does.
        /// </summary>
        [DataMember]
        [DefaultValue(true)]
        [SupportsModelBinding]
        [IgnorePanelChange]
        public bool UninstalledNotify { get; set; }

        [DataMember]
        [DefaultValue(false)]
        [SupportsModelBinding]
        public bool RemapSiteCode0 { get; set; }

        // Relationships
        [InverseProperty("ParentPanel")]
        public virtual List<DoorBase> Doors { get; set; }

        /// <summary>
        /// Navigation for CustomerId. It is excluded from serialization and binding, so the owning
        /// customer comes only from code, such as the constructor.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        [Bindable(false)]
        public virtual Customer Customer { get; set; }

        /// <summary>
        /// Required on an int never fails, so a value of 0 passes attribute validation.
        /// </summary>
        [Required(ErrorMessageResourceName = nameof(Lang.Validation.AttributeRequired), ErrorMessageResourceType = typeof(Lang.Validation))]
        [DisplayName("Customer")]
        [ForeignKey("Customer")]
        [DataMember]
        [Bindable(false)]
        public int CustomerId { get; set; }

        /// <summary>
        /// Navigation for PartitionId, excluded from the data contract and JSON.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        public virtual Partition Partition { get; set; }

        /// <summary>
        /// Like CustomerId, Required here cannot reject 0.
        /// </summary>
        [Required(ErrorMessageResourceName = nameof(Lang.Validation.AttributeRequired), ErrorMessageResourceType = typeof(Lang.Validation))]
        [DisplayName("Partition")]
        [ForeignKey("Partition")]
        [DataMember]
        public int PartitionId { get; set; }

        /// <summary>
        /// Foreign key for the Site navigation below, shown to users with its own label,
        /// description and placeholder.
        /// </summary>
        [Display(Name = nameof(Lang.InputInfo.DoorPanel_SiteId_Label), ResourceType = typeof(Lang.InputInfo))]
        [DisplayName("Site")]
        [ForeignKey("Site")]
        [DataMember]
        [Required(ErrorMessageResourceName = nameof(Lang.Validation.AttributeRequired), ErrorMessageResourceType = typeof(Lang.Validation))]
        [FieldDescription(typeof(Lang.InputInfo), nameof(Lang.InputInfo.DoorPanel_SiteId_Description))]
        [PlaceHolder(typeof(Lang.InputInfo), nameof(Lang.InputInfo.DoorPanel_SiteId_PlaceHolder))]
        public int SiteId { get; set; }

        /// <summary>
        /// The constructor sets this navigation rather than SiteId. SiteId is filled from it only
        /// when Entity Framework fixes up the relationship.
        /// </summary>
        [Bindable(false)]
        public virtual Site Site { get; set; }

        public virtual ICollection<Reader> Readers { get; set; }

        /// <summary>
        /// Validate limits this count by the runtime type: 0 to 4 for DoorPanel, 0 to 8 for IOPanel
        /// and ElevatorPanel, and exactly 0 for any other type.
        /// </summary>
        [DataMember]
        [DefaultValue(0)]
        [FieldDescription(typeof(Lang.InputInfo), nameof(Lang.InputInfo.ElevatorPanel_NumberOfIO8Expanders_Description))]
        [PlaceHolder(typeof(Lang.InputInfo), nameof(Lang.InputInfo.ElevatorPanel_NumberOfIO8Expanders_PlaceHolder))]
        [Display(Name = nameof(Lang.InputInfo.ElevatorPanel_NumberOfIO8Expanders_Label), ResourceType = typeof(Lang.InputInfo))]
        [SupportsModelBinding]
        public int NumberOfIO8Expanders { get; set; }

        /// <summary>
        /// One of eight expander slots, Expander1 to Expander8, each defaulting to 0. No shown
        /// validation checks them against NumberOfIO8Expanders.
        /// </summary>
        [DataMember]
        [DefaultValue(0)]
        [SupportsModelBinding]
        public int Expander1 { get;set; }

        [DataMember]
        [DefaultValue(0)]
        [SupportsModelBinding]
        public int Expander2 { get; set; }

        [DataMember]
        [DefaultValue(0)]
        [SupportsModelBinding]
        public int Expander3 { get; set; }

        [DataMember]
        [DefaultValue(0)]
        [SupportsModelBinding]
        public int Expander4 { get; set; }

        [DataMember]
        [DefaultValue(0)]
        [SupportsModelBinding]
        public int Expander5 { get; set; }

        [DataMember]
        [DefaultValue(0)]
        [SupportsModelBinding]
        public int Expander6 { get; set; }

        [DataMember]
        [DefaultValue(0)]
        [SupportsModelBinding]
        public int Expander7 { get; set; }

        [DataMember]
        [DefaultValue(0)]
        [SupportsModelBinding]
        public int Expander8 { get; set; }

        [DataMember]
        [SupportsModelBinding]
        [DefaultValue(false)]
        public bool IgnoreSiteCode { get; set; }

        /// <summary>
        /// SetupDefaultRelaysAndInputs appends to this collection and to RelayConfigurationItems.
        /// Both must already be non-null, or the first Add throws a NullReferenceException.
        /// </summary>
        public virtual ICollection<PanelInputConfiguration> InputConfigurationItems { get; set; }

        public virtual ICollection<PanelRelayConfiguration> RelayConfigurationItems { get; set; }

        /// <summary>
        /// The card mappings whose output is this panel (the inverse of CardMapping.Panel, as Site.CardMapping).
        /// </summary>
        public virtual ICollection<CardMapping> CardMapping { get; set; }

        /// <summary>
        /// The default points of an elevator or IO panel (the elevator panel's, which the IO panel shares).
        /// </summary>
        public void SetupDefaultRelaysAndInputs(Customer customer)
        {
            // Nothing is added unless PanelModelHelpers.PRS returns true for the result of
            // Is<HardwarePanel>(this). Past this check, the method appends without looking at the
            // existing items, so a second call adds a second full set with the same indexes.
            if (!PanelModelHelpers.PRS(PanelModelHelpers.Is<HardwarePanel>(this))) return;

            // First pass: eight boards, each with BoardSize points, and one input plus one relay
            // per point sharing one IndexOnPanel. The indexes run from 0 to 8 × BoardSize − 1. If
            // BoardSize were 8, board 2 point 3 would get index 19 and the label suffix "3-4",
            // from board + 1 and point + 1.
            for (int board = 0; board < 8; board++)
            {
                for (int point = 0; point < (int)ThirdGenModelConstants.BoardSize; point++)
                {
                    // Every input in the first pass starts with usage None.
                    InputConfigurationItems.Add(new PRSInputConfiguration()
                    {
                        IndexOnPanel = point + board * (int)ThirdGenModelConstants.BoardSize,
                        InputUsage = IOInputUsage.None,
                        Customer = this.Customer,
                        ParentPanel = this,
                        Name = $"{Lang.SystemWide.Input} {board + 1}-{point + 1}"
                    });

                    // Every relay in the first pass starts Unused, normally open and with event
                    // reporting suppressed.
                    RelayConfigurationItems.Add(new IORelayConfiguration()
                    {
                        IndexOnPanel = point + board * (int)ThirdGenModelConstants.BoardSize,
                        RelayUsage = IORelayUsage.Unused,
                        DoNotReportEvents = true,
                        IsNormallyClosed = false,
                        Customer = this.Customer,
                        ParentPanel = this,
                        Name = $"{Lang.SystemWide.Output} {board + 1}-{point + 1}"
                    });
                }
            }

            // The second pass starts right after the last index of the first pass, so its points
            // never collide with the first 8 × BoardSize.
            var start = (int)ThirdGenModelConstants.BoardSize * 8;
            // Second pass of two more boards. Each index is start + point + board × BoardSize, and
            // both labels put board + 1 + BoardSize before the dash instead of board + 1.
            for (int board = 0; board < 2; board++)
            {
                for (int point = 0; point < (int)ThirdGenModelConstants.BoardSize; point++)
                {
                    // Inputs at point 6 and above get usage Any, and lower points keep None, so
                    // with BoardSize 8 points 6 and 7 on each of these two boards become Any.
                    InputConfigurationItems.Add(new PRSInputConfiguration()
                    {
                        IndexOnPanel = start + point + board * (int)ThirdGenModelConstants.BoardSize,
                        InputUsage = point >= 6 ? IOInputUsage.Any : IOInputUsage.None,
                        Customer = this.Customer,
                        ParentPanel = this,
                        Name = $"{Lang.SystemWide.Input} {board + 1 + ThirdGenModelConstants.BoardSize}-{point + 1}"
                    });

                    // Label number for this relay: points 0 to 3 become 1 to 4, while points from
                    // 4 up keep their own number, so point 4 gives 4 and point 7 gives 7.
                    var pointPlusOne = point > 3 ? point : point + 1;

                    // Only relays at points 3 and 7 start as Custom. All the others start Unused,
                    // and like the first pass they are normally open with events suppressed.
                    RelayConfigurationItems.Add(new IORelayConfiguration()
                    {
                        IndexOnPanel = start + point + board * (int)ThirdGenModelConstants.BoardSize,
                        RelayUsage = point switch
                        {
                            3 or 7 => IORelayUsage.Custom,
                            _ => IORelayUsage.Unused
                        },
                        DoNotReportEvents = true,
                        IsNormallyClosed = false,
                        Customer = this.Customer,
                        ParentPanel = this,
                        Name = $"{Lang.SystemWide.Output} {board + 1 + ThirdGenModelConstants.BoardSize}-{pointPlusOne}"
                    });
                }
            }
        }

        //This constructor will be used by Entity Framework
        public HardwarePanel()
        {

        }

        /// <summary>
        /// Sets the Customer, Partition and Site navigations rather than their id properties, which
        /// stay 0 until Entity Framework fixes them up from the navigations. The model argument
        /// must be non-null, since its Identifier is read. The collections used by
        /// SetupDefaultRelaysAndInputs are not created here.
        /// </summary>
        public HardwarePanel(Customer customer, Partition partition, IPanelModel model, Site site, string name, string description, string macAddress, int password)
        {
            Customer = customer;
            Partition = partition;
            Name = name;
            PanelMacAddress = macAddress;
            Description = description;
            PanelModel = model.Identifier;
            Site = site;
            // The password is kept as given, so the [Range(0, 9999)] check later sees the number
            // the caller passed.
            PanelPassword = password;
            // Called last, after every assignment above. Because the method is virtual, a subclass
            // override runs during this base constructor, before the subclass constructor body has
            // executed.
            SetDefaults();
        }

        /// <summary>
        /// The base implementation does nothing, so the DefaultValue attributes are not applied
        /// here.
        /// </summary>
        public virtual void SetDefaults()
        {
            
        }

        public void SetExpanderConfig(IEnumerable<DeviceType> expanderConfigItems)
        {
        }

        /// <summary>
        /// Runs ValidateConnectivityOptions, then ValidateWIfiSettings, then
        /// ValidateExpanderSettings, then the address format loop, and returns every error found
        /// rather than stopping at the first. For example, Static mode with an empty PanelIPAddress
        /// and a door panel with 5 expanders yields two results.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            List<ValidationResult> results = new List<ValidationResult>();

            results.AddRange(ValidateConnectivityOptions(validationContext));
            results.AddRange(ValidateWIfiSettings(validationContext));
            results.AddRange(ValidateExpanderSettings(validationContext));

            // These strings must match the property names exactly. After a rename, the lookup
            // below finds no property, p is null and that field is silently skipped.
            string[] ipFields = new string[4] { "PanelIPAddress", "PanelSubnetMask", "GatewayIPAddress", "DnsIPAddress" };
            foreach (string ipField in ipFields)
            {
                // GetType() returns the runtime type, so the lookup searches the subclass's
                // properties as well as the ones declared here.
                PropertyInfo p = this.GetType().GetProperties().Where(a => a.Name == ipField).FirstOrDefault();
                if(p != null)
                {
                    string val = (string)p.GetValue(this, null);

                    // Null or empty values are skipped, so the format check never makes a field
                    // mandatory. Presence in Static mode is checked by
                    // ValidateConnectivityOptions.
                    if (string.IsNullOrEmpty(val))
                        continue;

                    IPAddress ip;
                    if (!IPAddress.TryParse(val, out ip))
                        results.Add(new ValidationResult(Lang.Validation.InvalidIPAddress, new string[] { ipField }));

                }
            }

            return results;
        }

        private IEnumerable<ValidationResult> ValidateExpanderSettings(ValidationContext validationContext)
        {
            List<ValidationResult> results = new List<ValidationResult>();

            int expCnt = NumberOfIO8Expanders;
            int max = 0;
            // The limit depends on the runtime subclass. A type that matches none of the three
            // keeps max at 0, so any count above 0 is rejected for it.
            if (this is DoorPanel)
                max = 4;
            else if (this is IOPanel)
                max = 8;
            else if (this is ElevatorPanel)
                max = 8;

            // Both ends are checked: -1 always fails, and a DoorPanel with 5 fails with a message
            // formatted with its limit of 4.
            if (expCnt < 0 || expCnt > max)
                results.Add(new ValidationResult(String.Format(Lang.Validation.MaxExpanderCount, max), new string[] { "NumberOfIO8Expanders" }));

            return results;
        }

        private IEnumerable<ValidationResult> ValidateWIfiSettings(ValidationContext validationContext)
        {
            return new List<ValidationResult>();
        }

        private IEnumerable<ValidationResult> ValidateConnectivityOptions(ValidationContext validationContext)
        {
            // Only Static mode adds rules here. These two results carry no member names, so they
            // are reported against the whole object rather than a field. String.Format with no
            // arguments returns the text unchanged unless it contains a placeholder, in which case
            // it throws a FormatException.
            List<ValidationResult> results = new List<ValidationResult>();

            if(ConnectionMode == TCPConnectionMode.Static)
            {
                if (string.IsNullOrEmpty(PanelIPAddress))
                    results.Add(new ValidationResult(String.Format(Lang.Validation.PanelIPRequired)));

                if (string.IsNullOrEmpty(PanelSubnetMask))
                    results.Add(new ValidationResult(String.Format(Lang.Validation.PanelSubnetRequired)));
            }

            return results;
        }
    }
}
