/*
 * Defines the stored site record. Entity Framework Core maps it to a table with foreign keys to
 * its customer and partition. DataContractSerializer and Json.NET serialize only the members
 * marked DataMember. Validation attributes bound each editable field, taking error text from the
 * Validation resources and labels from InputInfo. A site built through the public constructor runs
 * SetDefaults first and then gets its name, description, time zone and empty panel, position and
 * card-mapping lists. Deletion is soft: a row counts as deleted once DeletedOn holds a time, and a
 * row-version stamp guards against concurrent updates.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;
using ProtectorNet.CommonActors;
using CommonValidators;
using ProtectorNet.Db;
using ProtectorNet.Db.Alarm;
using ProtectorNet.Lang;
using ProtectorNet.ModelBinder;
using ProtectorNet.PanelChangeTracker;
using ProtectorNet.Utilities;
using System;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{
    /// <summary>
    /// Because the class is a DataContract, both Json.NET and DataContractSerializer serialize only
    /// members with DataMember, so TimeStamp, Areas and every JsonIgnore navigation stay out of the
    /// payload.
    /// </summary>
    [DataContract]
    public class Site : ISoftDeletable, IBelongToACustomer, IAmVersioned, ISupportDefaultValues, IActor,
        IBelongToAPartition, IAffectPanelChanges
    {
        /// <summary>
        /// Hands the instance to DefaultsModelManager; the public constructor calls this before
        /// assigning fields, so its arguments always replace any default set here for those fields.
        /// </summary>
        public void SetDefaults()
        {
            DefaultsModelManager.SetToDefaults(this);
        }

        /// <summary>
        /// Always returns PanelChangeAffectsMethod.Site for every instance; NotMapped and the
        /// ignore attributes keep it out of the table and out of serialized output.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        [NotMapped]
        public PanelChangeAffectsMethod AffectsChanges
        {
            get { return PanelChangeAffectsMethod.Site; }
        }

        [Key]
        [DataMember]
        [IgnorePanelChange]
        public int Id { get; set; }

        /// <summary>
        /// Name must be 2 to 64 characters long, Required rejects an empty string, and the
        /// forbidden list refuses characters such as '?', '/', '"' and ','. For example "HQ"
        /// passes, "A" fails the length check and "North, East" fails on the comma.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired",
            ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [StringLength(64, MinimumLength = 2, ErrorMessageResourceName = "AttributeStringLength",
             ErrorMessageResourceType = typeof(Validation))]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';',
            '\"', '~', ',')]
        [FieldDescription(typeof(InputInfo), "Site_Name_Description")]
        [PlaceHolder(typeof(InputInfo), "Site_Name_PlaceHolder")]
        [Display(Name = "Site_Name_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding]
        public string Name { get; set; }

        /// <summary>
        /// Description is optional and capped at 255 characters with no minimum; its forbidden set
        /// matches Name's except that a comma is allowed, so "North, East" is accepted here.
        /// </summary>
        [DataMember]
        [StringLength(255, ErrorMessageResourceName = "AttributeStringLength",
            ErrorMessageResourceType = typeof(Validation))]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';',
            '\"', '~')]
        [FieldDescription(typeof(InputInfo), "Site_Description_Description")]
        [PlaceHolder(typeof(InputInfo), "Site_Description_PlaceHolder")]
        [Display(Name = "Site_Description_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding]
        [IgnorePanelChange]
        public string Description { get; set; }

        /// <summary>
        /// Priority is validated to the range 0 through 99 and starts at 0.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired",
            ErrorMessageResourceType = typeof(Validation))]
        [Range(0, 99, ErrorMessageResourceName = "AttributeRange",
            ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [DefaultValue(0)]
        [IgnorePanelChange]
        public int Priority { get; set; }

        /// <summary>
        /// EF Core puts the value loaded with the entity into the WHERE clause of updates and
        /// deletes, so saving a site that another writer changed in the meantime matches no row and
        /// raises a concurrency exception instead of overwriting.
        /// </summary>
        [ConcurrencyCheck]
        [Timestamp]
        public byte[] TimeStamp { get; set; }

        [NotMapped]
        [IgnoreDataMember]
        [JsonIgnore]
        [Bindable(false)]
        [IgnorePanelChange]
        public bool Deleted
        {
            get
            {
                if (DeletedOn.HasValue)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Setting a time here is what soft-deletes the site; because it is excluded from
        /// serialization, clients see neither the time nor the derived flag.
        /// </summary>
        [Bindable(false)]
        [IgnoreDataMember]
        [JsonIgnore]
        public DateTime? DeletedOn { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired",
            ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [FieldDescription(typeof(InputInfo), "Site_TimeZone_Description")]
        [PlaceHolder(typeof(InputInfo), "Site_TimeZone_PlaceHolder")]
        [Display(Name = "Site_TimeZone_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding]
        public string TimeZone { get; set; }

        /// <summary>
        /// Held in a single byte, so values run from 0 to 255; no range attribute narrows it
        /// further.
        /// </summary>
        [DataMember]
        [SupportsModelBinding]
        public byte OSDPEncryptionCode { get; set; }

        #region IBelongToACustomer Members

        [IgnoreDataMember]
        [JsonIgnore]
        public virtual Customer Customer { get; set; }

        /// <summary>
        /// Carries the customer relationship; ForeignKey ties it to the Customer navigation, so EF
        /// Core reads and writes the link through this column whether or not Customer is loaded.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired",
            ErrorMessageResourceType = typeof(Validation))]
        [DisplayName("Customer")]
        [ForeignKey("Customer")]
        [DataMember]
        public int CustomerId { get; set; }

        #endregion

        #region IBelongToAPartition Members

        [IgnoreDataMember]
        [JsonIgnore]
        public virtual Partition Partition { get; set; }

        /// <summary>
        /// Follows the same pattern as CustomerId: a required foreign key for Partition that is
        /// serialized, while the navigation itself is not.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired",
            ErrorMessageResourceType = typeof(Validation))]
        [DisplayName("Partition")]
        [ForeignKey("Partition")]
        [DataMember]
        public int PartitionId { get; set; }

        #endregion

        /// <summary>
        /// An ICollection of Panels that are located in the Site.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        public virtual ICollection<HardwarePanel> Panels { get; set; }


        /// <summary>
        /// A collection of Alarms provisioned at this site.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        public virtual ICollection<AlarmPanel> AlarmPanels { get; set; }

        /// <summary>
        /// A collection of user position reports for anti-passback control.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        public virtual ICollection<APBUserPosition> APBUserPositions { get; set; }

        /// <summary>
        /// Unlike the other collections, CardMapping and CustomCardFormat are DataMembers, so they
        /// go out with the serialized site; both constructors start CardMapping as an empty list.
        /// </summary>
        [DataMember]
        public virtual ICollection<CardMapping> CardMapping { get; set; }

        [DataMember]
        public virtual CustomCardFormat CustomCardFormat { get; set; }

        /// <summary>
        /// Has no serialization attributes, so under the DataContract it is never serialized, and
        /// neither constructor creates this list.
        /// </summary>
        public ICollection<Area> Areas { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired",
            ErrorMessageResourceType = typeof(Validation))]
        [DefaultValue(false)]
        [SupportsModelBinding]
        [DataMember]
        public bool EnableAPBTimeOut { get; set; }

        /// <summary>
        /// Required only when EnableAPBTimeOut is true; otherwise it may stay null, and null also
        /// passes the Range check. When set, the value must lie between 10 and 2550, so 5 is
        /// rejected while 10 and 2550 are accepted.
        /// </summary>
        [RequiredIf("EnableAPBTimeOut", true)]
        [Range(10, 2550, ErrorMessageResourceName = "AttributeRange",
            ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [DefaultValue(null)]
        [UnitType(UnitTypes.Seconds, 10, 10)]
        [FieldDescription(typeof(InputInfo), "Door_APBTimeOut_Description")]
        [PlaceHolder(typeof(InputInfo), "Door_APBTimeOut_PlaceHolder")]
        [Display(Name = "Door_APBTimeOut_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding]
        public int? APBTimeOut { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired",
            ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [FieldDescription(typeof(InputInfo), "Door_EnableAPB_Description")]
        [PlaceHolder(typeof(InputInfo), "Door_EnableAPB_PlaceHolder")]
        [Display(Name = "Door_EnableAPB_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding]
        public bool EnableAPB { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired",
            ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [FieldDescription(typeof(InputInfo), "Door_APBReportUserLocation_Description")]
        [PlaceHolder(typeof(InputInfo), "Door_APBReportUserLocation_PlaceHolder")]
        [Display(Name = "Door_APBReportUserLocation_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding]
        public bool APBReportUserLocation { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired",
            ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [FieldDescription(typeof(InputInfo), "Door_APBIgnoreDoorContact_Description")]
        [PlaceHolder(typeof(InputInfo), "Door_AAPBIgnoreDoorContact_PlaceHolder")]
        [Display(Name = "Door_APBIgnoreDoorContact_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding]
        public bool APBIgnoreDoorContact { get; set; }


        [Required(ErrorMessageResourceName = "AttributeRequired",
            ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [FieldDescription(typeof(InputInfo), "Door_APBSoft_Description")]
        [PlaceHolder(typeof(InputInfo), "Door_APBSoft_PlaceHolder")]
        [Display(Name = "Door_APBSoft_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding]
        public bool APBSoft { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired",
            ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [FieldDescription(typeof(InputInfo), "Door_APBExcludeSecurity_Description")]
        [PlaceHolder(typeof(InputInfo), "Door_APBExcludeSecurity_PlaceHolder")]
        [Display(Name = "Door_APBExcludeSecurity_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding]
        public bool APBExcludeSecurity { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired",
            ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [FieldDescription(typeof(InputInfo), "Door_APBExcludeSupervisor_Description")]
        [PlaceHolder(typeof(InputInfo), "Door_APBExcludeSupervisor_PlaceHolder")]
        [Display(Name = "Door_APBExcludeSupervisorLabel", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding]
        public bool APBExcludeSupervisor { get; set; }

        /// <summary>
        /// ResetAPBDaily starts false; when it is true, ResetAPBOnHour below becomes required.
        /// </summary>
        [FieldDescription(typeof(InputInfo), "DoorPanel_ResetAPBDaily_Description")]
        [PlaceHolder(typeof(InputInfo), "DoorPanel_ResetAPBDaily_PlaceHolder")]
        [SupportsModelBinding]
        [DataMember]
        [DefaultValue(false)]
        public bool ResetAPBDaily { get; set; }

        /// <summary>
        /// An hour of the day in the range 0 to 23, starting at 0; for example 23 passes and 24
        /// fails.
        /// </summary>
        [DefaultValue(0)]
        [SupportsModelBinding]
        [DataMember]
        [Range(0, 23, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
        [RequiredIf(nameof(ResetAPBDaily), true)]
        public int ResetAPBOnHour { get; set; }

        /// <summary>
        /// Each card bit length has its own enum, so a site keeps a separate format choice for each
        /// length from 26 to 75 bits; each DefaultValue names the starting choice.
        /// </summary>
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
        /// SetDefaults runs first so that the assignments after it replace any defaults for name,
        /// description and time zone; Panels, APBUserPositions and CardMapping start as empty
        /// lists, so callers can add to them without null checks.
        /// </summary>
        public Site(string name, string description, string timeZone)
        {
            SetDefaults();

            Description = description;
            Name = name;
            Panels = new List<HardwarePanel>();
            APBUserPositions = new List<Db.APBUserPosition>();
            CardMapping = new List<CardMapping>();
            TimeZone = timeZone;
        }

        /// <summary>
        /// Being parameterless and protected, it lets EF Core materialize rows while application
        /// code must use the public constructor; it creates only the APBUserPositions and
        /// CardMapping lists and does not call SetDefaults.
        /// </summary>
        protected Site()
        {
            APBUserPositions = new List<APBUserPosition>();
            CardMapping = new List<CardMapping>();
        }
    }
}
