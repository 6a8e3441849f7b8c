/*
 * Persists the setup of one hardware panel input as an Entity Framework row in
 * PanelInputConfigurations, and carries the validation, display and serialization metadata the
 * rest of the application reads from its attributes. Each row is tied by non-nullable foreign keys
 * to a parent panel and a customer, and optionally to a time zone, a holiday group and two panel
 * actions. The partition is not stored on the row: GetPartitionId looks it up through the parent
 * panel on each call. Object-level validation adds nothing, so the attribute rules are the only
 * declared checks.
 */
using Newtonsoft.Json;
using ProtectorNet.CommonActors;
using ProtectorNet.Lang;
using ProtectorNet.ModelBinder;
using ProtectorNet.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Runtime.Serialization;
using ProtectorNet.PanelChangeTracker;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;

namespace ProtectorNet.Db
{
    [Serializable]
    [DataContract]
    [Table("PanelInputConfigurations")]
    public class PanelInputConfiguration : IActor, IValidatableObject, IBelongToACustomer, IAffectPanelChanges, IBelongToAPartitionIndirectly, IBelongToPanel<HardwarePanel>
    {
        /// <summary>
        /// Backing field for InputUsageVal, which reads and writes it directly with no conversion
        /// or range check.
        /// </summary>
        protected int inputUsage;
        protected int? inputActionCode = 255;
        protected int? inputDefaultUsage;

        /// <summary>
        /// Runs one query per call, filtering Panels by ParentPanelId and projecting only
        /// PartitionId, so ParentPanelId must be set but the ParentPanel navigation need not be
        /// loaded. If no panel matches, FirstOrDefaultAsync yields the int default, so the result
        /// is 0 rather than an exception.
        /// </summary>
        public async Task<int> GetPartitionId(MainDatabaseContext dbContext)
        {
            return await dbContext.Panels.Where(a => a.Id == this.ParentPanelId).Select(a => a.PartitionId).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Always returns an empty list, so this type contributes no cross-field errors and only
        /// the per-property attributes can reject a value.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            return new List<ValidationResult>();
        }

        /// <summary>
        /// NotMapped keeps this out of the table and the ignore attributes keep it out of
        /// serialized output; the getter returns AlwaysInclude for every instance regardless of
        /// state.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        [NotMapped]
        public PanelChangeAffectsMethod AffectsChanges
        {
            get => PanelChangeAffectsMethod.AlwaysInclude;
        }

        [Key]
        [DataMember]
        [Bindable(false)]
        public int Id { get; set; }

        /// <summary>
        /// Column maps this property to the InputUsage column even though the property name ends in
        /// Val; the value passes straight through to inputUsage.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DisplayName("InputUsage")]
        [Column("InputUsage")]
        [DataMember]
        [FieldDescriptionAttribute(typeof(InputInfo), "PanelInputConfiguration_InputUsage_Description")]
        [PlaceHolderAttribute(typeof(InputInfo), "PanelInputConfiguration_InputUsage_PlaceHolder")]
        [Display(Name = "PanelInputConfiguration_InputUsage_Label", ResourceType = typeof(InputInfo))]
		public int InputUsageVal
        {
            get { return this.inputUsage; }
            set
            {
                this.inputUsage = value;
            }
        }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [FieldDescriptionAttribute(typeof(InputInfo), "PanelInputConfiguration_IsSupervised_Description")]
        [PlaceHolderAttribute(typeof(InputInfo), "PanelInputConfiguration_IsSupervised_PlaceHolder")]
        [Display(Name = "PanelInputConfiguration_IsSupervised_Label", ResourceType = typeof(InputInfo))]
        [DataMember]
        public bool IsSupervised { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [FieldDescriptionAttribute(typeof(InputInfo), "PanelInputConfiguration_IsInverted_Description")]
        [PlaceHolderAttribute(typeof(InputInfo), "PanelInputConfiguration_IsInverted_PlaceHolder")]
        [Display(Name = "PanelInputConfiguration_IsInverted_Label", ResourceType = typeof(InputInfo))]
        [DataMember]
        public bool IsInverted { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [FieldDescriptionAttribute(typeof(InputInfo), "PanelInputConfiguration_DoNotReportEvents_Description")]
        [PlaceHolderAttribute(typeof(InputInfo), "PanelInputConfiguration_DoNotReportEvents_PlaceHolder")]
        [Display(Name = "PanelInputConfiguration_DoNotReportEvents_Label", ResourceType = typeof(InputInfo))]
        public bool DoNotReportEvents { get; set; }

        /// <summary>
        /// Range is inclusive, so 0 and 95 are both accepted, giving 96 possible positions; 96
        /// fails with the AttributeRange message.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [Range(0, 95, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [Bindable(false)]
        [FieldDescriptionAttribute(typeof(InputInfo), "PanelInputConfiguration_IndexOnPanel_Description")]
        [PlaceHolderAttribute(typeof(InputInfo), "PanelInputConfiguration_IndexOnPanel_PlaceHolder")]
        [Display(Name = "PanelInputConfiguration_IndexOnPanel_Label", ResourceType = typeof(InputInfo))]
        public int IndexOnPanel { get; set; }

        /// <summary>
        /// Must be 2 to 128 characters: a single-character name fails StringLength, and null or
        /// empty fails Required first.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [StringLength(128, MinimumLength = 2, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [Bindable(false)]
        [FieldDescriptionAttribute(typeof(InputInfo), "PanelInputConfiguration_Name_Description")]
        [PlaceHolderAttribute(typeof(InputInfo), "PanelInputConfiguration_Name_PlaceHolder")]
        [Display(Name = "PanelInputConfiguration_Name_Label", ResourceType = typeof(InputInfo))]
        [DataMember]
        [IgnorePanelChange]
        public string Name { get; set; }

        /// <summary>
        /// Nullable, and Range treats null as valid, so an input with no door passes; a set value
        /// must be 0 to 15.
        /// </summary>
        [Range(0, 15, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [Bindable(false)]
        [FieldDescriptionAttribute(typeof(InputInfo), "PanelInputConfiguration_DoorIndex_Description")]
        [PlaceHolderAttribute(typeof(InputInfo), "PanelInputConfiguration_DoorIndex_PlaceHolder")]
        [Display(Name = "PanelInputConfiguration_DoorIndex_Label", ResourceType = typeof(InputInfo))]
        public int? DoorIndex { get; set; }

        /// <summary>
        /// DefaultValue is metadata only and does not initialise the property, so a new instance
        /// holds null here until something assigns it; when set, 0 to 240 is accepted.
        /// </summary>
        [DefaultValue(0)]
        [SupportsModelBinding]
        [DataMember]
        [Range(0, 240, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
        [UnitType(UnitTypes.TimeSpanSeconds, 1, 1)]
        public int? DetectionTime { get; set; }

        /// <summary>
        /// Same 0 to 2550000 range and unit metadata as Duration; null passes the range check.
        /// </summary>
        [DefaultValue(0)]
        [SupportsModelBinding]
        [DataMember]
        [Range(0, 2550000, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
        [UnitType(UnitTypes.TimeSpan, 100, 100)]
        public int? Delay { get; set; }

        [DefaultValue(0)]
        [SupportsModelBinding]
        [DataMember]
        [Range(0, 2550000, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
        [UnitType(UnitTypes.TimeSpan, 100, 100)]
        public int? Duration { get; set; }

        /// <summary>
        /// DefaultValue(false) is only metadata, so the property still starts as null on a new
        /// instance.
        /// </summary>
        [DataMember]
        [SupportsModelBinding]
        [DefaultValue(false)]
        public bool? ReportStart { get; set; }

        /// <summary>
        /// Declares true as its default through metadata, unlike ReportStart, but the property
        /// itself still starts as null.
        /// </summary>
        [DataMember]
        [SupportsModelBinding]
        [DefaultValue(true)]
        public bool? ReportEnd { get; set; }

        /// <summary>
        /// Navigation for TimeZoneId; excluded from both JSON and data-contract output, so
        /// serialized rows carry only the id.
        /// </summary>
        [Bindable(false)]
        [IgnoreDataMember]
        [JsonIgnore]
        public virtual InputTimeZone TimeZone { get; set; }

        /// <summary>
        /// Nullable foreign key, so the time zone relationship is optional and null leaves the
        /// input without one.
        /// </summary>
        [ForeignKey("TimeZone")]
        [DataMember]
        [Bindable(false)]
        [SupportsModelBinding]
        public int? TimeZoneId { get; set; }

        [Bindable(false)]
        public virtual HolidayIOGroup HolidayGroup { get; set; }

        /// <summary>
        /// Nullable, so the holiday group relationship is optional, like the time zone.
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
        /// Non-nullable, so every input row needs a parent panel; GetPartitionId filters on this
        /// value rather than on the navigation.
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
        /// Non-nullable and Required, so every row is owned by exactly one customer.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DisplayName("Customer")]
        [ForeignKey("Customer")]
        [DataMember]
        [Bindable(false)]
        public int CustomerId { get; set; }

        /// <summary>
        /// Unlike the other navigations here, this one is marked DataMember, so the loaded action
        /// object can appear in data-contract output while its id property below does not.
        /// </summary>
        [DataMember]
        public PanelAction OnAction { get; set; }

        /// <summary>
        /// Nullable, so an input may have no on action; the same holds for OffActionId.
        /// </summary>
        [SupportsModelBinding]
        [Bindable(false)]
        [ForeignKey("OnAction")]
        public int? OnActionId { get; set; }

        [DataMember]
        public PanelAction OffAction { get; set; }

        [SupportsModelBinding]
        [Bindable(false)]
        [ForeignKey("OffAction")]
        public int? OffActionId { get; set; }
    }
}
