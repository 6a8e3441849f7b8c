/*
 * Describes a site record that is mapped for persistence by data annotations, serialized by
 * DataContract and Json.NET, and bound and validated through attributes that carry localized
 * labels and error messages. Each site belongs to one customer and one partition through foreign
 * keys. It groups hardware panels, alarm panels, anti-passback user positions and areas, and holds
 * site-wide anti-passback settings and one card format choice per card bit length. Deletion is
 * soft: DeletedOn records it and Deleted is derived from it. The public constructor applies
 * attribute defaults first and only then the given name, description and time zone, so defaults
 * never overwrite those arguments.
 */
using CommonValidators;
using ProtectorNet.Cameras.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db.Alarm;
using ProtectorNet.ModelBinder;
using ProtectorNet.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using ProtectorNet.PanelChangeTracker;


namespace ProtectorNet.Db
{
    /// <summary>
    /// IsReference makes the DataContract serializer write shared or cyclic object references once
    /// and refer back to them, instead of repeating or looping over the same instance.
    /// </summary>
    [DataContract(IsReference = true)]
    public class Site : ISoftDeletable, IBelongToACustomer, IAmVersioned, ISupportDefaultValues, IActor, IBelongToAPartition, IAffectPanelChanges
    {
        /// <summary>
        /// Hands the whole object to DefaultsModelManager; the DefaultValue attributes below
        /// declare the starting values, such as Priority 0, both APB switches off and every card
        /// format Automatic.
        /// </summary>
        public void SetDefaults()
        {
            DefaultsModelManager.SetToDefaults(this);
        }

        /// <summary>
        /// Always returns PanelChangeAffectsMethod.Site; it is excluded from storage and from both
        /// serializers, so only code reading the object in memory ever sees it.
        /// </summary>
        [IgnoreDataMember]
        [Newtonsoft.Json.JsonIgnore]
        [NotMapped]
        public PanelChangeAffectsMethod AffectsChanges { get { return PanelChangeAffectsMethod.Site; } }

        /// <summary>
        /// Primary key; IgnorePanelChange keeps a change of id from being treated as a panel
        /// change.
        /// </summary>
        [DataMember(IsRequired = true, EmitDefaultValue = false, Order = 0)]
        [Key]
        [IgnorePanelChange]
        public int Id { get; set; }

        /// <summary>
        /// Required, 2 to 64 characters, and barred from the listed symbols, including the comma;
        /// for example "Main, East" is rejected here but would pass as a Description.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        [StringLength(64, MinimumLength = 2, ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = "AttributeStringLength")]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',')]
        [FieldDescription(typeof(Lang.InputInfo), "Site_Name_Description")]
        [PlaceHolder(typeof(Lang.InputInfo), "Site_Name_PlaceHolder")]
        [Display(Name = "Site_Name_Label", ResourceType = typeof(Lang.InputInfo))]
        [SupportsModelBinding]
        public string Name { get; set; }

        /// <summary>
        /// Optional, up to 255 characters, with the same barred symbols as Name except the comma;
        /// edits are ignored by panel change tracking.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        [StringLength(255, ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = "AttributeStringLength")]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~')]
        [FieldDescription(typeof(Lang.InputInfo), "Site_Description_Description")]
        [PlaceHolder(typeof(Lang.InputInfo), "Site_Description_PlaceHolder")]
        [Display(Name = "Site_Description_Label", ResourceType = typeof(Lang.InputInfo))]
        [SupportsModelBinding]
        [IgnorePanelChange]
        public string Description { get; set; }

        /// <summary>
        /// Required on a non-nullable int is always satisfied, so only the 0 to 99 range limits
        /// this value.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = "AttributeRequired")]
        [Range(0, 99, ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = "AttributeRange")]
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        [DefaultValue(0)]
        [IgnorePanelChange]
        public int Priority { get; set; }

        /// <summary>
        /// Row version set by the database; an update whose TimeStamp no longer matches the stored
        /// row is rejected as a concurrency conflict. With no DataMember on a DataContract class,
        /// it is left out of serialization.
        /// </summary>
        [ConcurrencyCheck]
        [Timestamp]
        public byte[] TimeStamp { get; set; }

        /// <summary>
        /// True exactly when DeletedOn has a value; computed on each read and never stored or
        /// serialized.
        /// </summary>
        [NotMapped]
        [Bindable(BindableSupport.No)]
        [IgnoreDataMember]
        [Newtonsoft.Json.JsonIgnore]
        [IgnorePanelChange]
        public bool Deleted { get { if (DeletedOn == null) return false; else return true; } }

        /// <summary>
        /// Null means the site is live; setting a time soft-deletes it. The value is hidden from
        /// binding and both serializers.
        /// </summary>
        [Bindable(BindableSupport.No)]
        [IgnoreDataMember]
        [Newtonsoft.Json.JsonIgnore]
        public DateTime? DeletedOn { get; set; }

        /// <summary>
        /// Required, but the format of the zone string is not checked here; the public constructor
        /// assigns it from its argument.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        [FieldDescription(typeof(Lang.InputInfo), "Site_TimeZone_Description")]
        [PlaceHolder(typeof(Lang.InputInfo), "Site_TimeZone_PlaceHolder")]
        [Display(Name = "Site_TimeZone_Label", ResourceType = typeof(Lang.InputInfo))]
        [SupportsModelBinding]
        public string TimeZone { get; set; }

        [IgnoreDataMember]
        [Newtonsoft.Json.JsonIgnore]
        public virtual Customer Customer { get; set; }

        /// <summary>
        /// Linked to the Customer navigation by ForeignKey; the navigation is hidden from
        /// serializers, so only this id travels with the site.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DisplayName("Customer")]
        [ForeignKey("Customer")]
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public int CustomerId { get; set; }

        [IgnoreDataMember]
        [Newtonsoft.Json.JsonIgnore]
        public virtual Partition Partition { get; set; }

        /// <summary>
        /// Linked to the Partition navigation by ForeignKey; as with CustomerId, only the id is
        /// serialized.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DisplayName("Partition")]
        [ForeignKey("Partition")]
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public int PartitionId { get; set; }

        /// <summary>
        /// The public constructor starts this as an empty list; the protected constructor leaves it
        /// null until it is filled in.
        /// </summary>
        [IgnoreDataMember]
        [Newtonsoft.Json.JsonIgnore]
        public virtual ICollection<HardwarePanel> Panels { get; set; }

        /// <summary>
        /// Neither constructor creates this collection, so it stays null until it is set or loaded.
        /// </summary>
        [IgnoreDataMember]
        [Newtonsoft.Json.JsonIgnore]
        public virtual ICollection<AlarmPanel> AlarmPanels { get; set; }

        /// <summary>
        /// Both constructors create this list, so it is never null on a freshly built site.
        /// </summary>
        [IgnoreDataMember]
        [Newtonsoft.Json.JsonIgnore]
        public virtual ICollection<APBUserPosition> APBUserPositions { get; set; }

        /// <summary>
        /// Has no DataMember, so it is not serialized, and being non-virtual it is not lazy-loaded
        /// by proxies; neither constructor creates it.
        /// </summary>
        public ICollection<Area> Areas { get; set; }

        /// <summary>
        /// Switches the RequiredIf check on APBTimeOut on or off.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DefaultValue(false)]
        [SupportsModelBinding]
        [DataMember]
        public bool EnableAPBTimeOut { get; set; }

        /// <summary>
        /// RequiredIf demands a value only while EnableAPBTimeOut is true, and Range passes null,
        /// so: flag off with null is valid; flag on with null fails; 5 fails the 10 to 2550 range
        /// whatever the flag.
        /// </summary>
        [RequiredIf("EnableAPBTimeOut", true)]
        [Range(10, 2550, ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = "AttributeRange")]
        [DataMember]
        [DefaultValue(null)]
        [UnitType(UnitTypes.Seconds, 10, 10)]
        [FieldDescription(typeof(Lang.InputInfo), "Door_APBTimeOut_Description")]
        [PlaceHolder(typeof(Lang.InputInfo), "Door_APBTimeOut_PlaceHolder")]
        [Display(Name = "Door_APBTimeOut_Label", ResourceType = typeof(Lang.InputInfo))]
        [SupportsModelBinding]
        public int? APBTimeOut { get; set; }

        /// <summary>
        /// Required on a bool is always satisfied; with EmitDefaultValue false a false value is
        /// left out of the serialized data and reads back as false when absent. The same holds for
        /// the five APB flags that follow.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        [FieldDescription(typeof(Lang.InputInfo), "Door_EnableAPB_Description")]
        [PlaceHolder(typeof(Lang.InputInfo), "Door_EnableAPB_PlaceHolder")]
        [Display(Name = "Door_EnableAPB_Label", ResourceType = typeof(Lang.InputInfo))]
        [SupportsModelBinding]
        public bool EnableAPB { get; set; }

        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        [FieldDescription(typeof(Lang.InputInfo), "Door_APBReportUserLocation_Description")]
        [PlaceHolder(typeof(Lang.InputInfo), "Door_APBReportUserLocation_PlaceHolder")]
        [Display(Name = "Door_APBReportUserLocation_Label", ResourceType = typeof(Lang.InputInfo))]
        [SupportsModelBinding]
        public bool APBReportUserLocation { get; set; }

        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        [FieldDescription(typeof(Lang.InputInfo), "Door_APBIgnoreDoorContact_Description")]
        [PlaceHolder(typeof(Lang.InputInfo), "Door_AAPBIgnoreDoorContact_PlaceHolder")]
        [Display(Name = "Door_APBIgnoreDoorContact_Label", ResourceType = typeof(Lang.InputInfo))]
        [SupportsModelBinding]
        public bool APBIgnoreDoorContact { get; set; }

        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        [FieldDescription(typeof(Lang.InputInfo), "Door_APBSoft_Description")]
        [PlaceHolder(typeof(Lang.InputInfo), "Door_APBSoft_PlaceHolder")]
        [Display(Name = "Door_APBSoft_Label", ResourceType = typeof(Lang.InputInfo))]
        [SupportsModelBinding]
        public bool APBSoft { get; set; }

        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        [FieldDescription(typeof(Lang.InputInfo), "Door_APBExcludeSecurity_Description")]
        [PlaceHolder(typeof(Lang.InputInfo), "Door_APBExcludeSecurity_PlaceHolder")]
        [Display(Name = "Door_APBExcludeSecurity_Label", ResourceType = typeof(Lang.InputInfo))]
        [SupportsModelBinding]
        public bool APBExcludeSecurity { get; set; }

        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        [FieldDescription(typeof(Lang.InputInfo), "Door_APBExcludeSupervisor_Description")]
        [PlaceHolder(typeof(Lang.InputInfo), "Door_APBExcludeSupervisor_PlaceHolder")]
        [Display(Name = "Door_APBExcludeSupervisorLabel", ResourceType = typeof(Lang.InputInfo))]
        [SupportsModelBinding]
        public bool APBExcludeSupervisor { get; set; }

        /// <summary>
        /// Switches the RequiredIf check on ResetAPBOnHour.
        /// </summary>
        [FieldDescription(typeof(Lang.InputInfo), "DoorPanel_ResetAPBDaily_Description")]
        [PlaceHolder(typeof(Lang.InputInfo), "DoorPanel_ResetAPBDaily_PlaceHolder")]
        [SupportsModelBinding]
        [DataMember]
        [DefaultValue(false)]
        public bool ResetAPBDaily { get; set; }

        /// <summary>
        /// Non-nullable, so RequiredIf is always met; Range still applies whether or not daily
        /// reset is on, so 24 fails even when ResetAPBDaily is false.
        /// </summary>
        [DefaultValue(0)]
        [SupportsModelBinding]
        [DataMember]
        [Range(0, 23, ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = "AttributeRange")]
        [RequiredIf("ResetAPBDaily", true)]
        public int ResetAPBOnHour { get; set; }

        /// <summary>
        /// One card format per bit length, each defaulting to Automatic through SetDefaults; the
        /// eight properties below follow the same pattern.
        /// </summary>
        [DataMember]
        [SupportsModelBinding]
        [DefaultValue(CardFormat26Bit.Automatic)]
        public CardFormat26Bit CardFormat26Bit { get; set; }

        [DataMember]
        [SupportsModelBinding]
        [DefaultValue(CardFormat32Bit.Automatic)]
        public CardFormat32Bit CardFormat32Bit { get; set; }

        [DataMember]
        [SupportsModelBinding]
        [DefaultValue(CardFormat33Bit.Automatic)]
        public CardFormat33Bit CardFormat33Bit { get; set; }

        [DataMember]
        [SupportsModelBinding]
        [DefaultValue(CardFormat34Bit.Automatic)]
        public CardFormat34Bit CardFormat34Bit { get; set; }

        [DataMember]
        [SupportsModelBinding]
        [DefaultValue(CardFormat35Bit.Automatic)]
        public CardFormat35Bit CardFormat35Bit { get; set; }

        [DataMember]
        [SupportsModelBinding]
        [DefaultValue(CardFormat36Bit.Automatic)]
        public CardFormat36Bit CardFormat36Bit { get; set; }

        [DataMember]
        [SupportsModelBinding]
        [DefaultValue(CardFormat37Bit.Automatic)]
        public CardFormat37Bit CardFormat37Bit { get; set; }

        [DataMember]
        [SupportsModelBinding]
        [DefaultValue(CardFormat39Bit.Automatic)]
        public CardFormat39Bit CardFormat39Bit { get; set; }

        [DataMember]
        [SupportsModelBinding]
        [DefaultValue(CardFormat75Bit.Automatic)]
        public CardFormat75Bit CardFormat75Bit { get; set; }

        /// <summary>
        /// SetDefaults runs first so the assignments after it win over any default; Panels and
        /// APBUserPositions start empty, while AlarmPanels and Areas are left null.
        /// </summary>
        public Site(string name, string description, string timeZone)
        {
            SetDefaults();
            Description = description;
            Name = name;
            Panels = new List<HardwarePanel>();
            APBUserPositions = new List<APBUserPosition>();
            TimeZone = timeZone;
        }

        /// <summary>
        /// Skips SetDefaults, so properties keep their CLR defaults until the caller fills them;
        /// only APBUserPositions is created up front.
        /// </summary>
        protected Site()
        {
            APBUserPositions = new List<APBUserPosition>();
        }
    }
}
