/*
 * Soft-deletable, versioned holiday entity scoped to one partition. It has a start date, a
 * reoccurrence flag and four sets of group assignments: user, door, floor and I/O groups. The
 * attributes carry the validation rules and decide what gets serialized, bound or mapped. Every
 * constructor creates the four assignment collections, so they are never null on a new instance.
 * Only the argument constructor applies model defaults. Changes to a holiday are tagged for
 * immediate access-point panel updates.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.Lang;
using ProtectorNet.PanelChangeTracker;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using CommonValidators;
using Newtonsoft.Json;
using ProtectorNet.ModelBinder;

namespace ProtectorNet.Db
{
    [DataContract]
    public sealed class Holiday : IDisplayable, ISoftDeletable, IAmVersioned, ISupportDefaultValues, IBelongToAPartition, IAffectPanelChanges, IActor
    {
        /// <summary>
        /// Hands the whole object to DefaultsModelManager, which fills properties with their
        /// configured default values.
        /// </summary>
        public void SetDefaults()
        {
            DefaultsModelManager.SetToDefaults(this);
        }

        /// <summary>
        /// Computed and unmapped. ImmediateAccessPoint tells change tracking how edits to a holiday
        /// reach the panels.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        [NotMapped]
        public PanelChangeAffectsMethod AffectsChanges => PanelChangeAffectsMethod.ImmediateAccessPoint;

        [Key]
        [DataMember]
        public int Id { get; set; }

        /// <summary>
        /// Only the date part is formatted for display and edit (yyyy-MM-dd).
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [DisplayFormat(DataFormatString = "{0:yyyy-MM-dd}", ApplyFormatInEditMode = true)]
        [FieldDescription(typeof(InputInfo), "Holiday_InitialDate_Description")]
        [PlaceHolder(typeof(InputInfo), "Holiday_InitialDate_PlaceHolder")]
        [Display(Name = "Holiday_InitialDate_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding]
        public DateTime InitialDate { get; set; }

        /// <summary>
        /// Must be 2 to 60 characters and may not contain any listed symbol, comma included. For
        /// example, "A" fails the length check and "Lobby, East" fails on the comma.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [StringLength(60, MinimumLength = 2, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',')]
        [FieldDescription(typeof(InputInfo), "Holiday_Name_Description")]
        [PlaceHolder(typeof(InputInfo), "Holiday_Name_PlaceHolder")]
        [Display(Name = "Holiday_Name_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding]
        [IgnorePanelChange]
        public string Name { get; set; }

        /// <summary>
        /// Optional and capped at 255 characters with no minimum. It uses the same forbidden set as
        /// Name except the comma, so commas are allowed here.
        /// </summary>
        [StringLength(255, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~')]
        [FieldDescription(typeof(InputInfo), "Holiday_Description_Description")]
        [PlaceHolder(typeof(InputInfo), "Holiday_Description_PlaceHolder")]
        [Display(Name = "Holiday_Description_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding]
        [IgnorePanelChange]
        public string Description { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [FieldDescription(typeof(InputInfo), "Holiday_WillReoccur_Description")]
        [PlaceHolder(typeof(InputInfo), "Holiday_WillReoccur_PlaceHolder")]
        [Display(Name = "Holiday_WillReoccur_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding]
        public bool WillReoccur { get; set; }

        /// <summary>
        /// Derived only from DeletedOn: any timestamp means deleted and null means live. It is not
        /// stored and never serialized.
        /// </summary>
        [NotMapped]
        [IgnoreDataMember]
        [JsonIgnore]
        [Bindable(false)]
        public bool Deleted
        {
            get
            {
                if (DeletedOn == null)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        [DataMember]
        [IgnoreDataMember]
        [JsonIgnore]
        [Bindable(false)]
        public DateTime? DeletedOn { get; set; }

        /// <summary>
        /// Null when the holiday is not one of the preset kinds.
        /// </summary>
        [DataMember]
        public HolidayEnums? PresetHolidayType { get; set; }

        /// <summary>
        /// Must fall between 0 and 255. It is required but kept out of serialization, JSON and
        /// model binding, so only server code sets it.
        /// </summary>
        [Range(0, 255, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [IgnoreDataMember]
        [JsonIgnore]
        [Bindable(false)]
        public int CustomerIdentifier { get; set; }

        /// <summary>
        /// Row version used as an optimistic concurrency token: Entity Framework rejects an update
        /// whose stored stamp no longer matches this one.
        /// </summary>
        [ConcurrencyCheck]
        [Timestamp]
        public byte[] TimeStamp { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        public Partition Partition { get; set; }

        /// <summary>
        /// Required foreign key for Partition. Neither constructor sets it, so callers must assign
        /// it before saving.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DisplayName("Partition")]
        [ForeignKey("Partition")]
        [DataMember]
        public int PartitionId { get; set; }

        /// <summary>
        /// Each of the four assignment collections is hidden from serialization and binding.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        [Bindable(false)]
        public ICollection<HolidayUserGroupAssignment> HolidayUserGroups { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        [Bindable(false)]
        public ICollection<HolidayDoorGroupAssignment> HolidayDoorGroups { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        [Bindable(false)]
        public ICollection<HolidayFloorGroupAssignment> HolidayFloorGroups { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        [Bindable(false)]
        public ICollection<HolidayIOGroupAssignment> HolidayIOGroups { get; set; }

        /// <summary>
        /// SetDefaults runs first, so the explicit arguments below overwrite any defaults for the
        /// same properties.
        /// </summary>
        public Holiday(string name, DateTime initialDate, bool willReoccur, int customerIdentifier, string description = null)
        {
            SetDefaults();

            Name = name;
            InitialDate = initialDate;
            WillReoccur = willReoccur;
            CustomerIdentifier = customerIdentifier;
            Description = description;
            HolidayDoorGroups = new List<HolidayDoorGroupAssignment>();
            HolidayUserGroups = new List<HolidayUserGroupAssignment>();
            HolidayFloorGroups = new List<HolidayFloorGroupAssignment>();
            HolidayIOGroups = new List<HolidayIOGroupAssignment>();
        }


        /// <summary>
        /// Does not call SetDefaults, so properties keep their type defaults. Only the collections
        /// are created.
        /// </summary>
        public Holiday()
        {
            HolidayDoorGroups = new List<HolidayDoorGroupAssignment>();
            HolidayUserGroups = new List<HolidayUserGroupAssignment>();
            HolidayFloorGroups = new List<HolidayFloorGroupAssignment>();
            HolidayIOGroups = new List<HolidayIOGroupAssignment>();
        }
    } 
}
