/*
 * Stores an elevator controlled by an elevator panel: its name, input and relay timing,
 * floor-numbering options, and links to a customer, a reader, a camera integrator and floors.
 * Partition membership is not stored on the elevator. GetPartitionId looks it up through the
 * parent panel. The full constructor assigns navigation objects, not foreign-key ids, creates
 * empty Floors and Associations lists, and then applies defaults through SetDefaults. Validate
 * adds no checks beyond the attribute rules on the properties.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;

using Microsoft.EntityFrameworkCore;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Lang;
using ProtectorNet.ModelBinder;
using ProtectorNet.PanelChangeTracker;
using ProtectorNet.CommonActors;
using System.Collections.Generic;
using CommonValidators;
using Newtonsoft.Json;
using sm = ProtectorNet.StatusManager.Abstract;
using ProtectorNet.Utilities;

namespace ProtectorNet.Db
{
    [Serializable]
    [DataContract]
    public class Elevator : IDisplayable, IBelongToACustomer, IAmVersioned, ISoftDeletable, ISupportDefaultValues, IActor, IValidatableObject, IAffectPanelChanges, IBelongToAPartitionIndirectly, IBelongToPanel<ElevatorPanel>
    {

        /// <summary>
        /// Reads the PartitionId of the panel whose Id is ParentPanelId. If no such panel exists,
        /// FirstOrDefaultAsync yields 0.
        /// </summary>
        public async Task<int> GetPartitionId(MainDatabaseContext dbContext)
        {
            return await dbContext.Panels.Where(a => a.Id == ParentPanelId).Select(a => a.PartitionId).FirstOrDefaultAsync();
        }

        /// <summary>
        /// An elevator change marks the panel, its controllers and its readers as changed.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        [NotMapped]
        public PanelChangeAffectsMethod AffectsChanges => PanelChangeAffectsMethod.Panel | PanelChangeAffectsMethod.Controllers | PanelChangeAffectsMethod.Readers;


        [Key]
        [DataMember]
        public int Id { get; set; }

        // PROPS
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [StringLength(60, MinimumLength = 2, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',')]
        [FieldDescription(typeof(InputInfo), "Elevator_Name_Description")]
        [PlaceHolder(typeof(InputInfo), "Elevator_Name_PlaceHolder")]
        [Display(Name = "Elevator_Name_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding]
        [IgnorePanelChange]
        public string Name { get; set; }

        /// <summary>
        /// The description is optional, up to 255 characters, and may contain commas, unlike Name.
        /// </summary>
        [StringLength(255, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~')]
        [FieldDescription(typeof(InputInfo), "Elevator_Description_Description")]
        [PlaceHolder(typeof(InputInfo), "Elevator_Description_PlaceHolder")]
        [Display(Name = "Elevator_Description_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding]
        [IgnorePanelChange]
        public string? Description { get; set; }

        /// <summary>
        /// Derived only from DeletedOn; this flag has no setter and is not mapped.
        /// </summary>
        [NotMapped]
        [Bindable(false)]
        [IgnorePanelChange]
        public bool Deleted
        {
            get
            {
                if (DeletedOn == null) return false;
                else return true;
            }
        }


        [DataMember]
        [Bindable(false)]
        [IgnorePanelChange]
        public DateTime? DeletedOn { get; set; }

        /// <summary>
        /// Unlike DoorTimeZone.TimeStamp, this concurrency token has no IgnorePanelChange
        /// attribute.
        /// </summary>
        [ConcurrencyCheck]
        [Timestamp]
        public byte[] TimeStamp { get; set; }

        /// <summary>
        /// Both wiring flags can be model-bound, and neither carries IgnorePanelChange, so changing
        /// either one marks a panel change.
        /// </summary>
        [DataMember]
        [SupportsModelBinding]
        public bool InputsInverted { get; set; }

        [DataMember]
        [SupportsModelBinding]
        public bool OutputsNormallyClosed { get; set; }

        /// <summary>
        /// The camera integrator is optional. Its id is null when none is linked, and it is
        /// excluded from panel-change tracking.
        /// </summary>
        [DataMember]
        [Bindable(false)]
        [IgnorePanelChange]
        public CameraIntegrator? CameraIntegrator { get; set; }


        [ForeignKey("CameraIntegrator")]
        [DataMember]
        [Bindable(false)]
        [SupportsModelBinding]
        [IgnorePanelChange]
        public int? CameraIntegratorId { get; set; }

        // FOREIGN KEYS

        [Bindable(false)]
        public ElevatorPanel ParentPanel { get; set; }


        /// <summary>
        /// Required, but the full constructor sets only the ParentPanel navigation. The id is
        /// filled in when EF Core fixes up the relationship.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [ForeignKey("ParentPanel")]
        [DataMember]
        [Bindable(false)]
        [FieldDescription(typeof(InputInfo), "Elevator_ParentPanelId_Description")]
        [PlaceHolder(typeof(InputInfo), "Elevator_ParentPanelId_PlaceHolder")]
        [Display(Name = "Elevator_ParentPanelId_Label", ResourceType = typeof(InputInfo))]
        public int ParentPanelId { get; set; }

        [Bindable(false)]
        public Customer Customer { get; set; }
        /// <summary>
        /// Like ParentPanelId, this id is filled from the Customer navigation when the entity is
        /// tracked.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DisplayName("Customer")]
        [ForeignKey("Customer")]
        [DataMember]
        [Bindable(false)]
        public int CustomerId { get; set; }
        //--------------------------------------------
        [DataMember]
        public virtual ICollection<Floor> Floors { get; set; }

        [DataMember]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [FieldDescription(typeof(InputInfo), "Elevator_ButtonSensing_Description")]
        [PlaceHolder(typeof(InputInfo), "Elevator_ButtonSensing_PlaceHolder")]
        [Display(Name = "Elevator_ButtonSensing_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding]
        public bool ButtonSensing { get; set; }

        /// <summary>
        /// Unlike ButtonSensing, this flag has no SupportsModelBinding attribute.
        /// </summary>
        [DataMember]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [FieldDescription(typeof(InputInfo), "Elevator_BritishFloorNumbering_Description")]
        [PlaceHolder(typeof(InputInfo), "Elevator_BritishFloorNumbering_PlaceHolder")]
        [Display(Name = "Elevator_BritishFloorNumbering_Label", ResourceType = typeof(InputInfo))]
        public bool BritishFloorNumbering { get; set; }

        [Bindable(false)]
        [DataMember]
        public Reader? Reader { get; set; }

        /// <summary>
        /// This optional reader link reuses the Door_InsideReaderId resource keys for its label,
        /// description and placeholder.
        /// </summary>
        [ForeignKey("Reader")]
        [DataMember]
        [Bindable(false)]
        [FieldDescription(typeof(InputInfo), "Door_InsideReaderId_Description")]
        [PlaceHolder(typeof(InputInfo), "Door_InsideReaderId_PlaceHolder")]
        [Display(Name = "Door_InsideReaderId_Label", ResourceType = typeof(InputInfo))]
        public int? ReaderId { get; set; }   

        //Relations

        public virtual ICollection<CameraAssociation>? Associations { get; set; }

        /// <summary>
        /// Must be between 100 and 10000 when validated. The declared default is 5000.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [Range(100, 10000, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [DefaultValue(5000)]
        [UnitType(UnitTypes.Time, 100, 100)]
        [SupportsModelBinding]
        public int RelayPulseTime { get; set; }

        /// <summary>
        /// Must be between 0 and 10000. The declared default is 3000. Zero is allowed here, while
        /// RelayPulseTime must be at least 100.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [Range(0, 10000, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [DefaultValue(3000)]
        [UnitType(UnitTypes.Time, 100, 100)]
        [SupportsModelBinding]
        [FieldDescription(typeof(InputInfo), "Elevator_InputWaitTime_Description")]
        public int InputWaitTime { get; set; }


        /// <summary>
        /// SetDefaults runs last, after the given values are assigned, and hands the whole object
        /// to DefaultsModelManager.SetToDefaults.
        /// </summary>
        public Elevator(Customer customer, ElevatorPanel parentPanel, string name, string? description, bool buttonSensing = false, bool britishFloorNumbering = false)
         {
            this.ParentPanel = parentPanel;
            this.Customer = customer;
            this.Name = name;
            this.Description = description;
            this.ButtonSensing = buttonSensing;
            this.BritishFloorNumbering = britishFloorNumbering;

            this.Floors = new List<Floor>();
            this.Associations = new List<CameraAssociation>();

            SetDefaults();
        }

        /// <summary>
        /// Used for materialization. It creates only Floors, so Associations stays null and the int
        /// timings stay 0 until they are assigned or SetDefaults is called.
        /// </summary>
        public Elevator()
        {
            this.Floors = new List<Floor>();

        }

        public void SetDefaults()
        {
            DefaultsModelManager.SetToDefaults<Elevator>(this);
        }

        /// <summary>
        /// Always returns an empty list, so only the property attributes decide whether an elevator
        /// is valid.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            return new List<ValidationResult>();
        }
    }
}
