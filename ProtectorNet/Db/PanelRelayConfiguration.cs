/*
 * Persists the setup of one hardware panel relay as an Entity Framework row in
 * PanelRelayConfigurations, with attribute metadata for validation, display text and
 * serialization. Each row requires a parent panel and a customer through non-nullable foreign
 * keys. The partition is resolved on demand through the parent panel by GetPartitionId.
 * Object-level validation returns no errors, so only the attribute rules constrain values.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.Lang;
using ProtectorNet.ModelBinder;
using ProtectorNet.PanelChangeTracker;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace ProtectorNet.Db
{
    [Serializable]
    [DataContract]
    [Table("PanelRelayConfigurations")]
    public partial class PanelRelayConfiguration : IActor, IValidatableObject, IBelongToACustomer, IAffectPanelChanges, IBelongToAPartitionIndirectly, IBelongToPanel<HardwarePanel>
    {
        /// <summary>
        /// Byte backing fields for RelayUsageVal and DefaultRelayUsageVal; their properties carry
        /// no Range attribute, so any byte from 0 to 255 is accepted.
        /// </summary>
        protected byte relayUsage;
        protected byte relayDefaultUsage;

        /// <summary>
        /// Queries Panels by ParentPanelId and returns that panel's PartitionId. When no panel
        /// matches, FirstOrDefaultAsync yields 0 instead of throwing, and the navigation does not
        /// need to be loaded.
        /// </summary>
        public async Task<int> GetPartitionId(MainDatabaseContext dbContext)
        {
            return await dbContext.Panels.Where(a => a.Id == this.ParentPanelId).Select(a => a.PartitionId).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Always returns an empty list, so every validation failure for a relay comes from
        /// property attributes.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            return new List<ValidationResult>();
        }

        /// <summary>
        /// Kept out of the table by NotMapped and out of serialized output by the ignore
        /// attributes; it returns AlwaysInclude for every relay.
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
        /// Stored in the DefaultRelayUsage column despite the Val suffix on the property; get and
        /// set pass straight through to relayDefaultUsage.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DisplayName("DefaultRelayUsage")]
        [Column("DefaultRelayUsage")]
        [DataMember]
        [FieldDescriptionAttribute(typeof(InputInfo), "PanelRelayConfiguration_DefaultRelayUsage_Description")]
        [PlaceHolderAttribute(typeof(InputInfo), "PanelRelayConfiguration_DefaultRelayUsage_PlaceHolder")]
        [Display(Name = "PanelRelayConfiguration_DefaultRelayUsage_Label", ResourceType = typeof(InputInfo))]
        public byte DefaultRelayUsageVal
        {
            get { return this.relayDefaultUsage; }
            set
            {
                this.relayDefaultUsage = value;
            }
        }

        /// <summary>
        /// Stored in the RelayUsage column and backed by relayUsage with no conversion.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DisplayName("RelayUsage")]
        [Column("RelayUsage")]
        [DataMember]
        [FieldDescriptionAttribute(typeof(InputInfo), "PanelRelayConfiguration_RelayUsage_Description")]
        [PlaceHolderAttribute(typeof(InputInfo), "PanelRelayConfiguration_RelayUsage_PlaceHolder")]
        [Display(Name = "PanelRelayConfiguration_RelayUsage_Label", ResourceType = typeof(InputInfo))]
        public byte RelayUsageVal
        {
            get { return this.relayUsage; }
            set
            {
                this.relayUsage = value;
            }
        }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [FieldDescriptionAttribute(typeof(InputInfo), "PanelRelayConfiguration_IsNormallyClosed_Description")]
        [PlaceHolderAttribute(typeof(InputInfo), "PanelRelayConfiguration_IsNormallyClosed_PlaceHolder")]
        [Display(Name = "PanelRelayConfiguration_IsNormallyClosed_Label", ResourceType = typeof(InputInfo))]
        [DataMember]
        [Description("Sets if the relay is normally closed")]
        public bool IsNormallyClosed { get; set; }

        /// <summary>
        /// Inclusive range, so 0 through 95 are valid positions.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [Range(0, 95, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [Bindable(false)]
        [FieldDescriptionAttribute(typeof(InputInfo), "PanelRelayConfiguration_IndexOnPanel_Description")]
        [PlaceHolderAttribute(typeof(InputInfo), "PanelRelayConfiguration_IndexOnPanel_PlaceHolder")]
        [Display(Name = "PanelRelayConfiguration_IndexOnPanel_Label", ResourceType = typeof(InputInfo))]
        [Description("The physical location the relay is attached to")]
        public int IndexOnPanel { get; set; }

        /// <summary>
        /// Non-nullable, unlike the input's door index, so a relay with no assigned door still
        /// holds 0, which passes the 0 to 15 range.
        /// </summary>
        [Range(0, 15, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
        [Bindable(false)]
        [DataMember]
        [FieldDescriptionAttribute(typeof(InputInfo), "PanelRelayConfiguration_DoorIndex_Description")]
        [PlaceHolderAttribute(typeof(InputInfo), "PanelRelayConfiguration_DoorIndex_PlaceHolder")]
        [Display(Name = "PanelRelayConfiguration_DoorIndex_Label", ResourceType = typeof(InputInfo))]
        [Description("Sets which door the relay is associated with on the door panel")]
        public int DoorIndex { get; set; }

        /// <summary>
        /// Must be 2 to 128 characters; null or empty fails Required before the length check
        /// applies.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [StringLength(128, MinimumLength = 2, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [Bindable(false)]
        [DataMember]
        [FieldDescriptionAttribute(typeof(InputInfo), "PanelRelayConfiguration_Name_Description")]
        [PlaceHolderAttribute(typeof(InputInfo), "PanelRelayConfiguration_Name_PlaceHolder")]
        [Display(Name = "PanelRelayConfiguration_Name_Label", ResourceType = typeof(InputInfo))]
        [IgnorePanelChange]
        public string Name { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [FieldDescriptionAttribute(typeof(InputInfo), "PanelRelayConfiguration_DoNotReportEvents_Description")]
        [PlaceHolderAttribute(typeof(InputInfo), "PanelRelayConfiguration_DoNotReportEvents_PlaceHolder")]
        [Display(Name = "PanelRelayConfiguration_DoNotReportEvents_Label", ResourceType = typeof(InputInfo))]
        [Description("Sets if events are reported when this relay changes state")]
        public bool DoNotReportEvents { get; set; }

        /// <summary>
        /// Neither buzzer flag is Required; as plain bools they default to false on a new instance.
        /// </summary>
        [DataMember]
        [SupportsModelBinding]
        [Description("External buzzer only. Sets if buzzer can be activated by all doors associated to the panel")]
        public bool GlobalExternalBuzzer { get; set; }

        [DataMember]
        [SupportsModelBinding]
        [Description("External buzzer only. Disables held open from activating buzzer")]
        public bool GlobalExternalBuzzerDisableHeldOpen { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        [Bindable(false)]
        public virtual HardwarePanel ParentPanel { get; set; }

        /// <summary>
        /// Non-nullable, so each relay belongs to exactly one panel; GetPartitionId filters on this
        /// value.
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
        /// Non-nullable and Required, so each relay row is owned by one customer.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DisplayName("Customer")]
        [ForeignKey("Customer")]
        [DataMember]
        [Bindable(false)]
        public int CustomerId { get; set; }
    }
}
