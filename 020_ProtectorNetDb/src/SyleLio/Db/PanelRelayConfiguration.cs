/*
 * Maps one relay configuration row for Entity Framework Core and carries the validation,
 * serialization and display metadata for each field. The two usage codes sit in protected byte
 * fields behind pass-through properties, so subclasses can read the raw values while EF and the
 * serializers go through the properties. The panel, customer and time-zone navigation properties
 * are virtual and kept out of both serializers, but their integer keys are serialized, so clients
 * exchange ids rather than object graphs. Looking up the partition is a separate async query
 * against the context, keyed by ParentPanelId, so it works even when ParentPanel has not been
 * loaded.
 */
using LinqKit;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using ProtectorNet.CommonActors;
using ProtectorNet.DateHelpers;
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

namespace ProtectorNet.Db
{
    /// <summary>
    /// With DataContract on the class, DataContractSerializer writes only the members marked
    /// DataMember, and JsonIgnore keeps the navigation properties out of Newtonsoft.Json output.
    /// Table fixes the table name whatever the DbSet is called. The summary comes after the
    /// attributes, so tools that expect it directly above the declaration may not attach it to the
    /// class. AffectsChanges always returns the same enum value, so every instance reports the same
    /// change method to the change tracker.
    /// </summary>
    [Serializable]
    [DataContract]
    [Table("PanelRelayConfigurations")]
    /// <summary>
    /// This class handles the relay configuration for the door panel
    /// </summary>
    public class PanelRelayConfiguration : IActor, IValidatableObject, IBelongToACustomer, IAffectPanelChanges, IBelongToAPartitionIndirectly, IBelongToPanel<HardwarePanel>
    {
        /// <summary>
        /// Returns the partition of the panel this relay belongs to, fetched as one scalar column
        /// in a single query rather than by loading the HardwarePanel. If ParentPanelId is 7 and
        /// panel 7 has PartitionId 3, the result is 3. If no panel has that id, FirstOrDefaultAsync
        /// yields the int default, so the result is 0. The caller must pass a context that is still
        /// alive until the task completes.
        /// </summary>
        public async Task<int> GetPartitionId(MainDatabaseContext dbContext)
        {
            // The Where and Select run on the IQueryable, so EF translates them to SQL and only
            // the PartitionId value comes back. Calling ToList or AsEnumerable before the filter
            // would load every panel.
            return await dbContext.Panels.Where(a => a.Id == ParentPanelId).Select(a => a.PartitionId).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PanelRelayConfiguration"/> class
        /// </summary>
        public PanelRelayConfiguration()
        {
        }

        /// <summary>
        /// Backing store for RelayUsageVal. A new instance starts at 0 because the constructor sets
        /// nothing. As a byte it can only hold 0 to 255, and no Range attribute narrows that.
        /// </summary>
        protected byte relayUsage;
        /// <summary>
        /// Backing store for DefaultRelayUsageVal. It keeps its own value apart from relayUsage and
        /// also starts at 0.
        /// </summary>
        protected byte relayDefaultUsage;

        /// <summary>
        /// Gets the value to tell the change-log mechanism how to calcuate changes for this record
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        [NotMapped]
        public PanelChangeAffectsMethod AffectsChanges => PanelChangeAffectsMethod.AffectsPanelAndRelayConfiguration;

        ///<inheritdoc/>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            // Returns an empty list, so this type adds no cross-field rules. The attribute checks
            // still decide validity, for example IndexOnPanel must be between 0 and 95, DoorIndex
            // between 0 and 15, and Name between 2 and 128 characters.
            var retval = new List<ValidationResult>();

            // Callers that gather results get an empty sequence, never null, so they can enumerate
            // it without a null check.
            return retval;
        }

        /// <summary>
        /// Gets or sets the primary key ID for this row
        /// </summary>
        [Key()]
        [DataMember()]
        [Bindable(false)]
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the default relay usage
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
        [DisplayName("DefaultRelayUsage")]
        [Column("DefaultRelayUsage")]
        [DataMember()]
        [FieldDescription(typeof(InputInfo), "PanelRelayConfiguration_DefaultRelayUsage_Description")]
        [PlaceHolder(typeof(InputInfo), "PanelRelayConfiguration_DefaultRelayUsage_PlaceHolder")]
        [Display(Name = "PanelRelayConfiguration_DefaultRelayUsage_Label", ResourceType = typeof(InputInfo))]
        public byte DefaultRelayUsageVal {
            // Returns the field unchanged. The Column attribute maps this property to the
            // DefaultRelayUsage column, so the stored column name differs from the property name.
            get { return relayDefaultUsage; }
            // Any byte is stored exactly as given, with no conversion and no check beyond the byte
            // range.
            set { relayDefaultUsage = value; }
        }

        /// <summary>
        /// Gets or sets the relay usage
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
        [DisplayName("RelayUsage")]
        [Column("RelayUsage")]
        [DataMember()]
        [FieldDescription(typeof(InputInfo), "PanelRelayConfiguration_RelayUsage_Description")]
        [PlaceHolder(typeof(InputInfo), "PanelRelayConfiguration_RelayUsage_PlaceHolder")]
        [Display(Name = "PanelRelayConfiguration_RelayUsage_Label", ResourceType = typeof(InputInfo))]
        public byte RelayUsageVal
        {
            // Returns the relayUsage field unchanged. The data is stored in the RelayUsage column,
            // because Column overrides the RelayUsageVal property name.
            get { return relayUsage; }
            // Writes straight through to the field. Setting this never changes
            // DefaultRelayUsageVal.
            set { relayUsage = value; }
        }

        /// <summary>
        /// Gets or sets true if the relay is normally closed, or false
        /// to set the relay as normally open
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
        [FieldDescription(typeof(InputInfo), "PanelRelayConfiguration_IsNormallyClosed_Description")]
        [PlaceHolder(typeof(InputInfo), "PanelRelayConfiguration_IsNormallyClosed_PlaceHolder")]
        [Display(Name = "PanelRelayConfiguration_IsNormallyClosed_Label", ResourceType = typeof(InputInfo))]
        [DataMember()]
        [Description("Sets if the relay is normally closed")]
        public bool IsNormallyClosed { get; set; }

        /// <summary>
        /// Gets or sets the board index (0-95) of the physical board index, not the logical index.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
        [Range(0, 95, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Lang.Validation))]
        [DataMember()]
        [Bindable(false)]
        [FieldDescription(typeof(InputInfo), "PanelRelayConfiguration_IndexOnPanel_Description")]
        [PlaceHolder(typeof(InputInfo), "PanelRelayConfiguration_IndexOnPanel_PlaceHolder")]
        [Display(Name = "PanelRelayConfiguration_IndexOnPanel_Label", ResourceType = typeof(InputInfo))]
        [Description("The physical location the relay is attached to")]
        public int IndexOnPanel { get; set; }

        /// <summary>
        /// Gets or sets the Door Index (0-7, 8, 9-14, or 15).
        /// </summary>
        [Range(0, 15, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Lang.Validation))]
        [Bindable(false)]
        [DataMember()]
        [FieldDescription(typeof(InputInfo), "PanelRelayConfiguration_DoorIndex_Description")]
        [PlaceHolder(typeof(InputInfo), "PanelRelayConfiguration_DoorIndex_PlaceHolder")]
        [Display(Name = "PanelRelayConfiguration_DoorIndex_Label", ResourceType = typeof(InputInfo))]
        [Description("Sets which door the relay is associated with on the door panel")]
        public int DoorIndex { get; set; }

        /// <summary>
        /// Gets or sets a human-readable name for this relay configuration
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
        [StringLength(128, MinimumLength = 2, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Lang.Validation))]
        [Bindable(false)]
        [DataMember()]
        [FieldDescription(typeof(InputInfo), "PanelRelayConfiguration_Name_Description")]
        [PlaceHolder(typeof(InputInfo), "PanelRelayConfiguration_Name_PlaceHolder")]
        [Display(Name = "PanelRelayConfiguration_Name_Label", ResourceType = typeof(InputInfo))]
        [IgnorePanelChange()]
        public string Name { get; set; }

        /// <summary>
        /// This is a plain bool rather than a nullable one like ResetValue and Protected. A new
        /// instance, or a JSON payload that leaves it out, therefore ends up false, and a missing
        /// value cannot be told apart from an explicit false. Required has no effect on a
        /// non-nullable bool, because a value is always present.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
        [DataMember()]
        [FieldDescription(typeof(InputInfo), "PanelRelayConfiguration_DoNotReportEvents_Description")]
        [PlaceHolder(typeof(InputInfo), "PanelRelayConfiguration_DoNotReportEvents_PlaceHolder")]
        [Display(Name = "PanelRelayConfiguration_DoNotReportEvents_Label", ResourceType = typeof(InputInfo))]
        [Description("Sets if events are reported when this relay changes state")]
        public bool DoNotReportEvents { get; set; }

        /// <summary>
        /// Controls whether the relay is to be instructed to activate when the reset button is pushed
        /// </summary>
        [DefaultValue(false)]
        [SupportsModelBinding()]
        [DataMember()]
        public bool? ResetValue { get; set; }

        /// <summary>
        /// Gets or sets a flag to say if the relay can be unlocked/lock from an APP or not at the board level
        /// </summary>
        /// <remarks>
        /// If a relay is pacified *AND* has Protected = false, this prevents access from the APP to open/close relays on the panel
        /// </remarks>
        [SupportsModelBinding()]
        [DefaultValue(false)]
        [DataMember()]
        public bool? Protected { get; set; }


        /// <summary>
        /// Gets or sets a flag to say if this is a user-inntervention virtual relay
        /// 
        /// If a relay is a user-intervention virtual relay:
        ///   1.  Pressing the button results in a event "relay user intervened" being generated
        ///   2.  The system looks for event rules - that is virtual relays associated with a 1-4 minute timer activation for
        ///       the relay as a triggered output on another relay, and then allows the user's command to open the door
        ///       as necessary
        ///   3.  The system looks at the parent relay that this virtual relay is associated with, and issues a secondary command
        ///       to that relay i.e. to open the door lock, the elevator relay, etc.
        /// 
        /// Example:
        ///   1.  Delivery driver wishes to get into the building, presses the button on gate-microphone
        ///   2.  An intercom call is places at the front desk (relay stage 1)
        ///   3.  Relay for unlocking the door at MDF panel has an associated virtual relay that is created
        ///       when the intercom call is placed, and is used to turn on a relay, via an event rule 
        ///       i.e. virtual relay VR2 causes event 101 on panel #50105 (activation), and an event rule to 
        ///       activate panel #50105 relay 2 (unlock the door) when the event 101 occurs. This is a triggered
        ///       relay for 30 seconds when a driver calls, and pressing the unlock button on the microphone clears the
        ///       event rule condition allowing the door to unlock.
        /// </summary>
        [DataMember()]
        [DefaultValue(false)]
        public bool Virtual { get; set; }

        /// <summary>
        /// Gets or sets the parent panel that this relay belongs to
        /// </summary>
        [IgnoreDataMember()]
        [JsonIgnore()]
        [Bindable(false)]
        public virtual HardwarePanel ParentPanel { get; set; }

        /// <summary>
        /// Gets or sets the ID of the parent panel (the actual database foreign key)
        /// </summary>
        [DisplayName("ParentPanel")]
        [ForeignKey("ParentPanel")]
        [DataMember()]
        [Bindable(false)]
        public int ParentPanelId { get; set; }

        /// <summary>
        /// Gets or sets the customer of this record
        /// </summary>
        [IgnoreDataMember()]
        [JsonIgnore()]
        [Bindable(false)]
        public virtual Customer Customer { get; set; }

        /// <summary>
        /// Gets or sets the customer ID for this record
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
        [DisplayName("Customer")]
        [ForeignKey("Customer")]
        [DataMember()]
        [Bindable(false)]
        public int CustomerId { get; set; }






        /// <summary>
        /// Gets or sets the time zone for the group's recurring/daily schedule
        /// </summary>
        /// <remarks>
        /// If missing, the Customer.TimeZone will be used to govern schedule interpreatation, and
        /// daytimes
        /// </remarks>
        [Bindable(false)]
        [IgnoreDataMember()]
        [JsonIgnore()]
        public virtual OutputTimeZone TimeZone { get; set; }


        /// <summary>
        /// Gets or sets the key reference to the time zone used to specifiy the recurring/daily schedule
        /// </summary>
        [ForeignKey("TimeZone")]
        [DataMember()]
        [Bindable(false)]
        [SupportsModelBinding]
        public int? TimeZoneId { get; set; }
    }
}
