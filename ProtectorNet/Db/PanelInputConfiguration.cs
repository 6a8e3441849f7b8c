/*
 * Holds the settings of one panel input: its usage, wiring flags, position on the panel, timing
 * and reporting, software and linked-I/O options, schedule links, and the panel actions tied to
 * it. Validation rests on the Range, Required and StringLength attributes, since Validate adds
 * nothing, and the display attributes take their text from resource classes. The input belongs to
 * a customer and a panel, and it finds its partition through the panel's PartitionId.
 */
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using ProtectorNet.CommonActors;
using ProtectorNet.Lang;
using ProtectorNet.ModelBinder;
using ProtectorNet.PanelChangeTracker;
using ProtectorNet.Utilities;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{
    [Serializable]
    [DataContract]
    [Table("PanelInputConfigurations")]
    public class PanelInputConfiguration :  IActor,  IValidatableObject, IBelongToACustomer, IAffectPanelChanges, IBelongToAPartitionIndirectly, IBelongToPanel<HardwarePanel>
    {
        /// <summary>
        /// Does the same lookup as for panel actions: it reads the parent panel's PartitionId in
        /// one query and gives 0 when no panel matches ParentPanelId.
        /// </summary>
        public async Task<int> GetPartitionId(MainDatabaseContext dbContext)
        {
            return await dbContext.Panels.Where(a => a.Id == ParentPanelId).Select(a => a.PartitionId).FirstOrDefaultAsync();        
        }

        /// <summary>
        /// Always returns an empty list, so object-level validation adds no errors and every check
        /// comes from the property attributes.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            return new List<ValidationResult>();
        }

        /// <summary>
        /// NotMapped keeps this computed value out of the table, and JsonIgnore and
        /// IgnoreDataMember keep it out of serialized output.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        [NotMapped]
        public PanelChangeAffectsMethod AffectsChanges => PanelChangeAffectsMethod.AffectAlarmFeatureAndConfig;

        /// <summary>
        /// Backing field for InputUsageVal; because it is protected, derived types can reach it
        /// directly.
        /// </summary>
        protected int inputUsage;
        protected int? inputDefaultUsage;
        [Key]
        [DataMember]
        [Bindable(false)]
        public int Id { get; set; }

        /// <summary>
        /// The property is named InputUsageVal but maps to the InputUsage column. Required never
        /// fails here because an int always has a value.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DisplayName("InputUsage")]
        [Column("InputUsage")]

        [DataMember]
        [FieldDescription(typeof(InputInfo), "PanelInputConfiguration_InputUsage_Description")]
        [PlaceHolder(typeof(InputInfo), "PanelInputConfiguration_InputUsage_PlaceHolder")]
        [Display(Name = "PanelInputConfiguration_InputUsage_Label", ResourceType = typeof(InputInfo))]
        public int InputUsageVal
        {
            get => inputUsage;
            set => inputUsage = value;
        }

        /// <summary>
        /// Required on a non-nullable bool never fails, since false is a value. The same holds for
        /// IsInverted and DoNotReportEvents.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]

        [FieldDescription(typeof(InputInfo), "PanelInputConfiguration_IsSupervised_Description")]
        [PlaceHolder(typeof(InputInfo), "PanelInputConfiguration_IsSupervised_PlaceHolder")]
        [Display(Name = "PanelInputConfiguration_IsSupervised_Label", ResourceType = typeof(InputInfo))]
        [DataMember]
        public bool IsSupervised { get; set; }

        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [FieldDescription(typeof(InputInfo), "PanelInputConfiguration_IsInverted_Description")]
        [PlaceHolder(typeof(InputInfo), "PanelInputConfiguration_IsInverted_PlaceHolder")]
        [Display(Name = "PanelInputConfiguration_IsInverted_Label", ResourceType = typeof(InputInfo))]
        [DataMember]
        public bool IsInverted { get; set; }

        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DataMember]
        [FieldDescription(typeof(InputInfo), "PanelInputConfiguration_DoNotReportEvents_Description")]
        [PlaceHolder(typeof(InputInfo), "PanelInputConfiguration_DoNotReportEvents_PlaceHolder")]
        [Display(Name = "PanelInputConfiguration_DoNotReportEvents_Label", ResourceType = typeof(InputInfo))]
        public bool DoNotReportEvents { get; set; }

        /// <summary>
        /// Accepts positions 0 to 95 inclusive, so 96 fails with the AttributeRange message.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [Range(0, 95, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRange")]
        [DataMember]
        [Bindable(false)]
        [FieldDescription(typeof(InputInfo), "PanelInputConfiguration_IndexOnPanel_Description")]
        [PlaceHolder(typeof(InputInfo), "PanelInputConfiguration_IndexOnPanel_PlaceHolder")]
        [Display(Name = "PanelInputConfiguration_IndexOnPanel_Label", ResourceType = typeof(InputInfo))]
        public int IndexOnPanel { get; set; }

        /// <summary>
        /// Must hold 2 to 128 characters. A one-letter name fails StringLength, and a null or empty
        /// name fails Required.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [StringLength(128, MinimumLength = 2, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeStringLength")]
        [Bindable(false)]
        [FieldDescription(typeof(InputInfo), "PanelInputConfiguration_Name_Description")]
        [PlaceHolder(typeof(InputInfo), "PanelInputConfiguration_Name_PlaceHolder")]
        [Display(Name = "PanelInputConfiguration_Name_Label", ResourceType = typeof(InputInfo))]
        [DataMember]
        [IgnorePanelChange]
        public string Name { get; set; }

        /// <summary>
        /// Nullable, so an input with no door passes validation; when it is set, it must be 0 to
        /// 15.
        /// </summary>
        [Range(0, 15, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRange")]
        [DataMember]
        [Bindable(false)]
        [FieldDescription(typeof(InputInfo), "PanelInputConfiguration_DoorIndex_Description")]
        [PlaceHolder(typeof(InputInfo), "PanelInputConfiguration_DoorIndex_PlaceHolder")]
        [Display(Name = "PanelInputConfiguration_DoorIndex_Label", ResourceType = typeof(InputInfo))]
        public int? DoorIndex { get; set; }

        /// <summary>
        /// DefaultValue is metadata only and does not initialise the property, so a new instance
        /// starts with DetectionTime null. Allowed values run from 0 to 240.
        /// </summary>
        [DefaultValue(0)]
        [SupportsModelBinding]
        [DataMember]
        [Range(0, 240, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRange")]
        [UnitType(UnitTypes.SecondScale1By100, 1, 1)]
        public int? DetectionTime { get; set; }

        /// <summary>
        /// Delay and Duration share the range 0 to 2550000 and the same UnitType settings. A value
        /// of 2550001 fails Range, while null passes because Range skips null.
        /// </summary>
        [DefaultValue(0)]
        [SupportsModelBinding]
        [DataMember]
        [Range(0, 2550000, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRange")]
        [UnitType(UnitTypes.Millisecond1By1, 100, 100)]
        public int? Delay { get; set; }

        [DefaultValue(0)]
        [SupportsModelBinding]
        [DataMember]
        [Range(0, 2550000, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRange")]
        [UnitType(UnitTypes.Millisecond1By1, 100, 100)]
        public int? Duration { get; set; }


        /// <summary>
        /// DefaultValue(false) is not applied on construction, so null stays distinct from false
        /// until something sets the value.
        /// </summary>
        [DataMember]
        [SupportsModelBinding]
        [DefaultValue(false)]
        public bool? ReportStart { get; set; }

        /// <summary>
        /// Likewise, ReportEnd starts null on a new instance despite DefaultValue(true).
        /// </summary>
        [DataMember]
        [SupportsModelBinding]
        [DefaultValue(true)]
        public bool? ReportEnd { get; set; }

        [DataMember]
        [SupportsModelBinding]
        public int? LinkedIOIndex { get; set; }

        [DataMember]
        [SupportsModelBinding]
        [DefaultValue(false)]
        public bool SoftwareInput { get; set; }

        [DataMember]
        [SupportsModelBinding]
        [DefaultValue(false)]
        public bool SoftwareInputInitValue { get; set; }

        [DataMember]
        [SupportsModelBinding]
        [DefaultValue(false)]
        public bool UseLinkedInput { get; set; }

        [DataMember]
        [SupportsModelBinding]
        [DefaultValue(false)]
        public bool UseLinkedRelay { get; set; }

        [DataMember]
        [DefaultValue(false)]
        public bool Virtual { get; set; }

        protected int? inputActionCode = 0;


        /// <summary>
        /// Navigation to the schedule, kept out of JSON and data-contract output, so serialized
        /// inputs carry only TimeZoneId.
        /// </summary>
        [Bindable(false)]
        [IgnoreDataMember]
        [JsonIgnore]
        public virtual InputTimeZone TimeZone { get; set; }

        /// <summary>
        /// Nullable key: null leaves the input without a time zone, and EF Core treats the
        /// relationship as optional.
        /// </summary>
        [ForeignKey("TimeZone")]
        [DataMember]
        [Bindable(false)]
        [SupportsModelBinding]
        public int? TimeZoneId { get; set; }


        [Bindable(false)]
        public virtual HolidayIOGroup HolidayGroup { get; set; }

        /// <summary>
        /// Nullable like TimeZoneId, so an input may have no holiday group.
        /// </summary>
        [ForeignKey("HolidayGroup")]
        [DataMember]
        [Bindable(false)]
        [SupportsModelBinding]
        public int? HolidayGroupId { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        [Bindable(false)]
        public virtual HardwarePanel ParentPanel { get; set; }

        /// <summary>
        /// Non-nullable key, so every row points at a panel; the navigation above is hidden from
        /// serialization, and only this id travels.
        /// </summary>
        [DisplayName("ParentPanel")]
        [ForeignKey("ParentPanel")]
        [DataMember]
        [Bindable(false)]
        public int ParentPanelId { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        [Bindable(false)]
        public virtual Customer Customer { get; set; }

        /// <summary>
        /// Required on an int never fails, so an unset CustomerId stays 0 instead of raising a
        /// validation error.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DisplayName("Customer")]
        [ForeignKey("Customer")]
        [DataMember]
        [Bindable(false)]
        public int CustomerId { get; set; }


        /// <summary>
        /// OnAction and OffAction are separate optional references into the same action table, each
        /// with its own nullable key. Here the action object is a DataMember while OnActionId is
        /// not, so serialized output carries the action's own fields.
        /// </summary>
        [DataMember]
        public PanelAction? OnAction { get; set; }


        [Bindable(false)]
        [ForeignKey("OnAction")]
        [SupportsModelBinding]
        public int? OnActionId { get; set; }

        [DataMember]
        public PanelAction? OffAction { get; set; }

        /// <summary>
        /// A null key means no off action is linked; OnActionId works the same way.
        /// </summary>
        [Bindable(false)]
        [ForeignKey("OffAction")]
        [SupportsModelBinding]
        public int? OffActionId { get; set; }

    }
}
