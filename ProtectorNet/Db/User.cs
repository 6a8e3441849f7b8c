/*
 * An Entity Framework Core entity for a person who holds access rights. It is stored in the
 * database and carried through data-contract serialization. Attributes on each property set
 * whether it is mapped, serialized, model-bound, localized for input forms, or excluded from panel
 * change tracking. Navigation collections are never serialized, while flat ids, flags and dates
 * are. Validate adds a cross-field date check on top of the attribute rules, and GetPartitionIds
 * joins the partitions held in memory with those stored for the same Id.
 */
using System;
using System.Linq;
using ProtectorNet.CommonActors;
using JsonIgnoreAttribute = Newtonsoft.Json.JsonIgnoreAttribute;
using System.Runtime.Serialization;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using CommonValidators;
using ProtectorNet.Lang;
using System.Collections.Generic;
using ProtectorNet.ModelBinder;
using ProtectorNet.Db.Intercoms;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Db.Visitor;
using ProtectorNet.PanelChangeTracker;
using Microsoft.EntityFrameworkCore;

namespace ProtectorNet.Db
{

    [Serializable]
    [DataContract]
    public class User : ISoftDeletable, ITagged, IAmVersioned, IActor, IValidatableObject, IBelongToACustomer, IAffectPanelChanges, IBelongToManyPartitions, ITokenEntity
    {
        /// <summary>
        /// Runs after the attribute validators and checks only the pair of validity dates. When
        /// either date is null nothing is checked, and the list comes back empty. The comparison is
        /// strict, so equal start and expiry values pass. A start one day after expiry adds one
        /// error tied to the ExpiresOn member, so a form shows the message next to the expiry
        /// field.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
           List<ValidationResult> toReturn = new List<ValidationResult>();

            if(StartedOn.HasValue && ExpiresOn.HasValue)
                if(StartedOn.Value > ExpiresOn.Value)
                    toReturn.Add(new ValidationResult(Validation.ExpiryPastStartDate, new string[] { "ExpiresOn" }));

            return toReturn;
        }
        /// <summary>
        /// Returns the union of the ids in the in-memory Partitions collection and the ids stored
        /// in the database for a user with this Id. Rows added in memory but not yet saved are
        /// therefore counted, and so are stored rows the collection has not loaded. Each call runs
        /// one query at once because of ToList. With {3,5} in memory and {5,7} stored, the result
        /// is {3,5,7}: Union keeps the in-memory ids first and drops the repeated 5.
        /// </summary>
        public IEnumerable<int> GetPartitionIds(MainDatabaseContext dbContext)
        {
            List<int> myOwnParts = Partitions.Select(e => e.PartitionId).ToList();


            var usersinpartition = dbContext.Users.Where(a => a.Id == Id)
                .SelectMany(a => a.Partitions).Select(a => a.PartitionId).Distinct().ToList();

            return myOwnParts.Union(usersinpartition).Distinct();
        }


        /// <summary>
        /// Constant, unmapped and unserialized: every user reports Always, with no per-instance
        /// state.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        [NotMapped]
        public PanelChangeAffectsMethod AffectsChanges
        {
            get { return PanelChangeAffectsMethod.Always; }
        }

        /// <summary>
        /// Primary key. It is still 0 on a new entity until it is saved, which limits the database
        /// half of GetPartitionIds to rows with Id 0.
        /// </summary>
        [Key]
        [DataMember]
        public int Id { get; set; }


        /// <summary>
        /// Required, 1 to 60 characters, and free of every listed punctuation character. Edits to
        /// it are marked to be ignored for panel change tracking. LastName carries the same rules.
        /// </summary>
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        [StringLength(60, MinimumLength = 1, ErrorMessageResourceName = nameof(Validation.AttributeStringLength), ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [MayNotContainValidator('#', '$', '%', '^', '&', '*', '(', ')', '@', '!', '<', '>', '+', '=', '\\', '/', ':', ';', '"', '~', ',', '`')]
        [FieldDescription(typeof(InputInfo), "User_FirstName_Description")]
        [PlaceHolder(typeof(InputInfo), "User_FirstName_PlaceHolder")]
        [Display(Name = "User_FirstName_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding]
        [IgnorePanelChange]
        public string FirstName { get; set; }


        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        [StringLength(60, MinimumLength = 1, ErrorMessageResourceName = nameof(Validation.AttributeStringLength), ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [MayNotContainValidator('#', '$', '%', '^', '&', '*', '(', ')', '@', '!', '<', '>', '+', '=', '\\', '/', ':', ';', '"', '~', ',', '`')]
        [FieldDescription(typeof(InputInfo), "User_LastName_Description")]
        [PlaceHolder(typeof(InputInfo), "User_LastName_PlaceHolder")]
        [Display(Name = "User_LastName_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding]
        [IgnorePanelChange]
        public string LastName { get; set; }



        /// <summary>
        /// Optional, because it has no Required attribute. When present it must be at most 60
        /// characters and pass the EmailAddress format check.
        /// </summary>
        [StringLength(60, ErrorMessageResourceName = nameof(Validation.AttributeStringLength), ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [SupportsModelBinding]
        [IgnorePanelChange]
        [EmailAddress]
        public string Email { get; set; }

        /// <summary>
        /// Stored path of up to 1024 characters. JsonIgnore and IgnoreDataMember keep it out of
        /// both serializers, so clients never receive it. The thumbnail path below follows the same
        /// rules.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        [StringLength(1024, ErrorMessageResourceName = nameof(Validation.AttributeStringLength), ErrorMessageResourceType = typeof(Validation))]
        [FieldDescription(typeof(InputInfo), "User_PathToProfilePicture_Description")]
        [PlaceHolder(typeof(InputInfo), "User_PathToProfilePicture_PlaceHolder")]
        [Display(Name = "User_PathToProfilePicture_Label", ResourceType = typeof(InputInfo))]
        [IgnorePanelChange]
        public string PathToProfilePicture { get; set; }


        [IgnoreDataMember]
        [JsonIgnore]
        [StringLength(1024, ErrorMessageResourceName = nameof(Validation.AttributeStringLength), ErrorMessageResourceType = typeof(Validation))]
        [FieldDescription(typeof(InputInfo), "User_PathToProfilePictureThumbnail_Description")]
        [PlaceHolder(typeof(InputInfo), "User_PathToProfilePictureThumbnail_PlaceHolder")]
        [Display(Name = "User_PathToProfilePictureThumbnail_Label", ResourceType = typeof(InputInfo))]
        [IgnorePanelChange]
        public string PathToProfilePictureThumbnail { get; set; }



        /// <summary>
        /// Joins the names with one space and no trimming. A null FirstName with LastName "Smith"
        /// gives " Smith". Name below computes the identical string.
        /// </summary>
        [IgnorePanelChange]
        public string DisplayName
        {
            get
            {
                return FirstName + " " + LastName;
            }
        }

        [NotMapped]
        [IgnorePanelChange]
        public string Name
        {
            get
            {
                return FirstName + " " + LastName;
            }
        }

        /// <summary>
        /// Date-only display and edit format. Together with ExpiresOn it is checked by Validate.
        /// Either value may be null, which switches that check off.
        /// </summary>
        [DataMember]
        [DisplayFormat(DataFormatString = "{0:yyyy-MM-dd}", ApplyFormatInEditMode = true)]
        [FieldDescription(typeof(InputInfo), "User_StartedOn_Description")]
        [PlaceHolder(typeof(InputInfo), "User_StartedOn_PlaceHolder")]
        [Display(Name = "User_StartedOn_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding]
        public DateTime? StartedOn { get; set; }

        [DataMember]
        [DisplayFormat(DataFormatString = "{0:yyyy-MM-dd}", ApplyFormatInEditMode = true)]
        [FieldDescription(typeof(InputInfo), "User_ExpiresOn_Description")]
        [PlaceHolder(typeof(InputInfo), "User_ExpiresOn_PlaceHolder")]
        [Display(Name = "User_ExpiresOn_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding]
        public DateTime? ExpiresOn { get; set; }



        /// <summary>
        /// The following booleans are independent access flags. They are serialized and
        /// model-bound, and none is ignored for panel changes. The DefaultValue(false) markers only
        /// restate the default a bool already has.
        /// </summary>
        [DataMember]
        [FieldDescription(typeof(InputInfo), "User_IsMaster_Description")]
        [PlaceHolder(typeof(InputInfo), "User_IsMaster_PlaceHolder")]
        [Display(Name = "User_IsMaster_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding]
        public bool IsMaster { get; set; }


        [DataMember]
        [FieldDescription(typeof(InputInfo), "User_IsSupervisor_Description")]
        [PlaceHolder(typeof(InputInfo), "User_IsSupervisor_PlaceHolder")]
        [Display(Name = "User_IsSupervisor_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding]
        public bool IsSupervisor { get; set; }


        [DataMember]
        [FieldDescription(typeof(InputInfo), "User_IsSecurity_Description")]
        [PlaceHolder(typeof(InputInfo), "User_IsSecurity_PlaceHolder")]
        [Display(Name = "User_IsSecurity_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding]
        public bool IsSecurity { get; set; }

        [DataMember]
        [FieldDescription(typeof(InputInfo), "User_FirstCardInEnabled_Description")]
        [PlaceHolder(typeof(InputInfo), "User_FirstCardInEnabled_PlaceHolder")]
        [Display(Name = "User_FirstCardInEnabled_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding]
        public bool FirstCardInEnabled { get; set; }


        [DataMember]
        [FieldDescription(typeof(InputInfo), "User_HandicapOpener_Description")]
        [PlaceHolder(typeof(InputInfo), "User_HandicapOpener_PlaceHolder")]
        [Display(Name = "User_HandicapOpener_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding]
        public bool HandicapOpener { get; set; }


        [DataMember]
        [DefaultValue(false)]
        [FieldDescription(typeof(InputInfo), "User_CanTripleSwipe_Description")]
        [PlaceHolder(typeof(InputInfo), "User_CanTripleSwipe_PlaceHolder")]
        [Display(Name = "User_CanTripleSwipe_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding]
        public bool CanTripleSwipe { get; set; }


        [DataMember]
        [DefaultValue(false)]
        [FieldDescription(typeof(InputInfo), "User_CanDisengageEmergencyAlarm_Description")]
        [PlaceHolder(typeof(InputInfo), "User_CanDisengageEmergencyAlarm_PlaceHolder")]
        [Display(Name = "User_CanDisengageEmergencyAlarm_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding]
        public bool CanDisengageEmergencyAlarm { get; set; }


        [DataMember]
        [DefaultValue(false)]
        [FieldDescription(typeof(InputInfo), "User_DisAllowRemoteUnlock_Description")]
        [PlaceHolder(typeof(InputInfo), "User_DisAllowRemoteUnlock_PlaceHolder")]
        [Display(Name = "User_DisAllowRemoteUnlock_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding]
        public bool PreventRemoteUnlock { get; set; }


        [DataMember]
        [DefaultValue(false)]
        [FieldDescription(typeof(InputInfo), "User_PrivacyOverride_Description")]
        [PlaceHolder(typeof(InputInfo), "User_PrivacyOverride_PlaceHolder")]
        [Display(Name = "User_PrivacyOverride_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding]
        public bool PrivacyOverride { get; set; }


        [DataMember]
        [DefaultValue(false)]
        [FieldDescription(typeof(InputInfo), "User_AllowBackgroundBLE_Description")]
        [PlaceHolder(typeof(InputInfo), "User_AllowBackgroundBLE_PlaceHolder")]
        [Display(Name = "User_AllowBackgroundBLE_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding]
        public bool AllowBackgroundBLE { get; set; }



        /// <summary>
        /// Navigation for SecurityLevelId. It is excluded from serialization and binding, so only
        /// the id travels.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        [Bindable(false)]
        public virtual SecurityLevel SecurityLevel { get; set; }


        /// <summary>
        /// Required foreign key. Being an int, it holds 0 rather than null when never set.
        /// </summary>
        [ForeignKey("SecurityLevel")]
        [DataMember]
        [Bindable(false)]
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        [FieldDescription(typeof(InputInfo), "User_SecurityLevelId_Description")]
        [PlaceHolder(typeof(InputInfo), "User_SecurityLevelId_PlaceHolder")]
        [Display(Name = "User_SecurityLevelId_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding]
        public int SecurityLevelId { get; set; }



        /// <summary>
        /// Soft-delete marker: a non-null value means the user is deleted, and Deleted below is
        /// derived from it alone.
        /// </summary>
        [DataMember]
        [Bindable(false)]
        public DateTime? DeletedOn { get; set; }

        [NotMapped]
        [IgnoreDataMember]
        [JsonIgnore]
        [Bindable(false)]
        public bool Deleted
        {
            get
            {
                if (DeletedOn == null) return false; else return true;
            }

        }



        /// <summary>
        /// EF Core row-version token. A save whose stored version no longer matches this value
        /// fails with a concurrency exception instead of overwriting another change.
        /// </summary>
        [Timestamp]
        [ConcurrencyCheck]
        public byte[] TimeStamp { get; set; }




        /// <summary>
        /// Unmapped but serialized, so image data only travels with the object and is never stored
        /// in this table. The same holds for both accessory images.
        /// </summary>
        [NotMapped]
        [DataMember]
        [IgnorePanelChange]
        public string CardHolderImage { get; set; }

        [NotMapped]
        [DataMember]
        [IgnorePanelChange]
        public string AccessoryImage1 { get; set; }


        [DataMember]
        [SupportsModelBinding]
        public bool Disabled { get; set; }

        [NotMapped]
        [DataMember]
        [IgnorePanelChange]
        public string AccessoryImage2 { get; set; }


        /// <summary>
        /// Origin of the record. Both constructors set it to LocalAce before any other assignment.
        /// </summary>
        [IgnorePanelChange]
        [DataMember]
        [SupportsModelBinding]
        public ObjectSource UserSource { get; set; }


        /// <summary>
        /// Directory link data: the directory object id, the time of the last sync and the
        /// directory path. All three are excluded from panel change tracking.
        /// </summary>
        [DataMember]
        [IgnorePanelChange]
        public Guid? LDAPId { get; set; }



        [DataMember]
        [IgnorePanelChange]
        public DateTime? LastSync { get; set; }


        [DataMember]
        [IgnorePanelChange]
        public string LDAPPath { get; set; }



        [DataMember]
        [IgnorePanelChange]
        [SupportsModelBinding]
        public string AlternateId1 { get; set; }


        [DataMember]
        [IgnorePanelChange]
        [SupportsModelBinding]
        public string AlternateId2 { get; set; }

        /// <summary>
        /// DefaultValue is metadata only. Neither constructor assigns Notes, so it stays null until
        /// set.
        /// </summary>
        [DefaultValue("")]
        [DataMember]
        public string Notes { get; set; }



        [DataMember]
        [SupportsModelBinding]
        [Phone]
        public string PhoneNumber { get; set; }



        [DataMember]
        [SupportsModelBinding]
        public bool SendDisabled { get; set; }


        [DataMember]
        [SupportsModelBinding]
        public bool IsTemporary { get; set; }



        [DataMember]
        public string EntraId { get; set; }




        /// <summary>
        /// Photo ETag of up to 256 characters, kept out of both serializers.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        [StringLength(256)]
        public string EntraPhotoEtag { get; set; }



        /// <summary>
        /// Audit fields. CreatedBy and UpdatedBy are optional foreign keys to the administrator
        /// navigations declared further down.
        /// </summary>
        [DataMember]
        [IgnorePanelChange]
        [SupportsModelBinding]
        public int? CreatedBy { get; set; }

        [DataMember]
        [SupportsModelBinding]
        [IgnorePanelChange]
        public DateTime? CreatedOn { get; set; }

        [DataMember]
        [SupportsModelBinding]
        [IgnorePanelChange]
        public int? UpdatedBy { get; set; }

        [DataMember]
        [SupportsModelBinding]
        [IgnorePanelChange]
        public DateTime? UpdatedOn { get; set; }


        [IgnoreDataMember]
        [JsonIgnore]
        [Bindable(false)]
        public virtual Customer Customer { get; set; }


        /// <summary>
        /// Required owning customer. Like SecurityLevelId, it falls back to 0 when unset.
        /// </summary>
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        [DisplayName("Customer")]
        [ForeignKey("Customer")]
        [DataMember]
        [Bindable(false)]
        public int CustomerId { get; set; }

        /// <summary>
        /// Each navigation collection is virtual and hidden from serializers and binding. Related
        /// cards, groups, field values and panel actions therefore have to be loaded and sent
        /// separately.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        [Bindable(false)]
        public virtual ICollection<Card> Cards { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        [Bindable(false)]
        public virtual ICollection<AccessPrivilegeGroupUsers> AccessPrivillegeGroups { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        [Bindable(false)]
        public virtual ICollection<UserDescriptionFieldValue> CustomFieldValues { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        [Bindable(false)]
        public virtual ICollection<UserReaderPanelAction> PanelActions { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        public virtual ICollection<UserPartitions> Partitions { get; set; } //For matching direct users into Ace Partitions

        /// <summary>
        /// Visit and apartment links. Unlike the collections above, neither constructor creates
        /// these, so they may be null on a new instance.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        public virtual ICollection<VisitAttendee> VisitAttendees { get; set; }


        [IgnoreDataMember]
        [JsonIgnore]
        public virtual ICollection<VisitHost> VisitHosts { get; set; }


        [IgnoreDataMember]
        [JsonIgnore]
        public virtual ICollection<ApartmentUser> Apartments { get; set; }



        [ForeignKey("CreatedBy")]
        [Bindable(false)]
        public virtual Administrator CreatedByAdmin { get; set; }


        [ForeignKey("UpdatedBy")]
        [Bindable(false)]
        public virtual Administrator UpdatedByAdmin { get; set; }


        /// <summary>
        /// Serialized name of the creating administrator. It is null when CreatedBy is null or the
        /// CreatedByAdmin navigation was not loaded. UpdatedAdmin works the same way with
        /// UpdatedByAdmin.
        /// </summary>
        [DataMember]
        [NotMapped]
        public string CreatedAdmin
        {
            get
            {
                return CreatedByAdmin?.Name;
            }
        }


        [DataMember]
        [NotMapped]
        [Bindable(false)]
        public string UpdatedAdmin
        {
            get
            {
                return UpdatedByAdmin?.Name;
            }
        }


        /// <summary>
        /// Initialized inline, so every constructor path starts with an empty, non-null list.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        public List<Tag> Tags { get; set; } = new List<Tag>();



        /// <summary>
        /// Also initialized inline, in the same way as Tags, and never serialized.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        public virtual ICollection<SupremaCredential> SupremaCredentials { get; set; } = new List<SupremaCredential>();



        /// <summary>
        /// Sets the required names and customer and marks the source as LocalAce. It creates empty
        /// lists for the five core collections so callers can add to them straight away.
        /// SecurityLevelId is left at 0, so it must be assigned before saving.
        /// </summary>
        public User(int customerId, string firstName, string lastName)
        {
            UserSource = ObjectSource.Local;
            FirstName = firstName;
            LastName = lastName;
            CustomerId = customerId;
            Cards = new List<Card>();
            AccessPrivillegeGroups = new List<AccessPrivilegeGroupUsers>();
            Partitions = new List<UserPartitions>();
            CustomFieldValues = new List<UserDescriptionFieldValue>();
            PanelActions = new List<UserReaderPanelAction>();
        }

        /// <summary>
        /// Parameterless form with the same collection setup and source, but with names and
        /// customer left unset. The attribute validators reject the empty names until they are
        /// filled in.
        /// </summary>
        public User()
        {
            UserSource = ObjectSource.Local;
            Cards = new List<Card>();
            AccessPrivillegeGroups = new List<AccessPrivilegeGroupUsers>();
            Partitions = new List<UserPartitions>();
            CustomFieldValues = new List<UserDescriptionFieldValue>();
            PanelActions = new List<UserReaderPanelAction>();
        }

    }
}
