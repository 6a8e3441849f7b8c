/*
 * A customer-owned user record that is stored through Entity Framework and exchanged through
 * DataContract and Json serialization, with attributes driving validation, model binding, display
 * text and panel change tracking for each property. Validation has two layers: the data-annotation
 * attributes check each property on its own, and Validate adds the cross-field rule between the
 * start and expiry dates. Deletion is soft, since DeletedOn records the moment and Deleted is
 * derived from it. GetPartitionIds merges the partition links held on this instance with those
 * saved in the database under the same Id, so links that are unsaved and links that are stored
 * both count.
 */
using ProtectorNet.CommonActors;
using CommonValidators;
using LinqKit;
using ProtectorNet.ModelBinder;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Runtime.Serialization;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.PanelChangeTracker;

namespace ProtectorNet.Db
{
	/// <summary>
	/// Navigation properties are virtual and kept out of DataContract and Json output, so a
	/// serialized user carries only the foreign key ids such as CustomerId and SecurityLevelId, not
	/// the related objects.
	/// </summary>
	[Serializable]
	[DataContract]
    public class User : ISoftDeletable, IAmVersioned, IActor, IValidatableObject, IBelongToACustomer, IAffectPanelChanges, IBelongToManyPartitions, ITokenEntity
    {
		/// <summary>
		/// Both constructors create every navigation collection, so a new user never has a null
		/// collection. GetPartitionIds reads Partitions without a null check and relies on this.
		/// </summary>
		public User()
		{
			// New users default to a local source; a different source has to be set explicitly
			// after construction.
			UserSource = ObjectSource.Local;
			Cards = new List<Card>();
			AccessPrivillegeGroups = new List<AccessPrivilegeGroupUsers>();
			Partitions = new List<UserPartitions>();
			CustomFieldValues = new List<UserDescriptionFieldValue>();
			PanelActions = new List<UserReaderPanelAction>();
		}
		
		// CTor
		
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

		// Validation

		public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
		{
			// Returns an empty list when the rule passes, so callers always get a sequence and
			// never null.
			var validations = new List<ValidationResult>();
			
			// The rule applies only when both dates are set, and it uses a strict comparison.
			// Equal dates pass, a missing date passes, and a start one day after the expiry fails
			// with the error attached to ExpiresOn.
			if (StartedOn.HasValue && ExpiresOn.HasValue)
				if (StartedOn.Value > ExpiresOn.Value)
					validations.Add(new ValidationResult(Lang.Validation.ExpiryPastStartDate, new [] { "ExpiresOn" }));
			
			return validations;
		}

		/// <summary>
		/// Both flags are combined on every user regardless of state, and the value is neither
		/// stored nor serialized.
		/// </summary>
		[NotMapped]
		[IgnoreDataMember]
		[JsonIgnore]
		public PanelChangeAffectsMethod AffectsChanges => PanelChangeAffectsMethod.HardwareReaders | PanelChangeAffectsMethod.Relays;

		// Methods

		public IEnumerable<int> GetPartitionIds(MainDatabaseContext dbContext)
		{
			// Materializing first means in-memory links on this instance count even before they
			// are saved, for example links just added to a new user.
			var partitionsFromUserArea =
				Partitions
				.Select(e => e.PartitionId)
				.ToList();
			
			// Union removes duplicates, so in-memory ids {1, 2} and stored ids {2, 3} give {1, 2,
			// 3}. For an unsaved user, the query matches only if a row with the same Id exists, so
			// usually only the in-memory ids remain.
			var result = 
				partitionsFromUserArea
				.Union(dbContext
					.Users
					.Where(a => a.Id == Id)
					.SelectMany(a => a.Partitions)
					.Select(a => a.PartitionId)
					.Distinct()
					.ToList())
				.Distinct();

			// The result is a deferred LINQ sequence over two lists that are already materialized,
			// so enumerating it again does not query the database again.
			return result;
		}

		// DB Fields
		
		[DataMember]
		[Key]
		public int Id { get; set; } 
		
		/// <summary>
		/// Required rejects null, empty and whitespace-only names because empty strings are not
		/// allowed by default, and the length must be 1 to 60 characters.
		/// </summary>
		[Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
		[StringLength(60, MinimumLength = 1, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Lang.Validation))]
		[DataMember]
		[MayNotContainValidator('#', '$', '%', '^', '&', '*', '(', ')', '@', '!', '<', '>', '+', '=', '\\', '/', ':', ';', '"', '~', ',', '`')]
		[FieldDescription(typeof(Lang.InputInfo), "User_FirstName_Description"), PlaceHolder(typeof(Lang.InputInfo), "User_FirstName_PlaceHolder")]
		[Display(Name = "User_FirstName_Label", ResourceType = typeof(Lang.InputInfo))]
		[SupportsModelBinding]
		[IgnorePanelChange]
		public string FirstName { get; set; }
		
		/// <summary>
		/// The same rules as FirstName apply: required, 1 to 60 characters, and the same forbidden
		/// punctuation.
		/// </summary>
		[Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
		[StringLength(60, MinimumLength = 1, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Lang.Validation))]
		[DataMember]
		[MayNotContainValidator('#', '$', '%', '^', '&', '*', '(', ')', '@', '!', '<', '>', '+', '=', '\\', '/', ':', ';', '"', '~', ',', '`')]
		[FieldDescription(typeof(Lang.InputInfo), "User_LastName_Description"), PlaceHolder(typeof(Lang.InputInfo), "User_LastName_PlaceHolder")]
		[Display(Name = "User_LastName_Label", ResourceType = typeof(Lang.InputInfo))]
		[SupportsModelBinding]
		[IgnorePanelChange]
		public string LastName { get; set; }
		
		/// <summary>
		/// Email is optional because EmailAddress and StringLength both accept null, but when a
		/// value is present it must look like an address and be at most 60 characters.
		/// </summary>
		[StringLength(60, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Lang.Validation))]
		[DataMember]
		[SupportsModelBinding]
		[IgnorePanelChange]
		[EmailAddress]
		public string Email { get; set; }
		
		/// <summary>
		/// The picture paths are stored but left out of both serialized forms, with at most 1024
		/// characters each.
		/// </summary>
		[JsonIgnore]
		[IgnoreDataMember]
		[StringLength(1024, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Lang.Validation))]
		[FieldDescription(typeof(Lang.InputInfo), "User_PathToProfilePicture_Description"), PlaceHolder(typeof(Lang.InputInfo), "User_PathToProfilePicture_PlaceHolder")]
		[Display(Name = "User_PathToProfilePicture_Label", ResourceType = typeof(Lang.InputInfo))]
		[IgnorePanelChange]
		public string PathToProfilePicture { get; set; }
		
		[JsonIgnore]
		[IgnoreDataMember]
		[StringLength(1024, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Lang.Validation))]
		[FieldDescription(typeof(Lang.InputInfo), "User_PathToProfilePictureThumbnail_Description"), PlaceHolder(typeof(Lang.InputInfo), "User_PathToProfilePictureThumbnail_PlaceHolder")]
		[Display(Name = "User_PathToProfilePictureThumbnail_Label", ResourceType = typeof(Lang.InputInfo))]
		[IgnorePanelChange]
		public string PathToProfilePictureThumbnail { get; set; }

		/// <summary>
		/// Joins the two names with one space, so a null part yields a leading or trailing space
		/// instead of throwing.
		/// </summary>
		[IgnorePanelChange]
		public string DisplayName => FirstName + " " + LastName;

		/// <summary>
		/// Built the same way as DisplayName but marked as not mapped, so it never becomes a
		/// column.
		/// </summary>
		[NotMapped]
		[IgnorePanelChange]
		public string Name => FirstName + " " + LastName;

		/// <summary>
		/// The date is shown as year-month-day in both display and edit mode.
		/// </summary>
		[DataMember]
		[DisplayFormat(DataFormatString = "{0:yyyy-MM-dd}", ApplyFormatInEditMode = true)]
		[FieldDescription(typeof(Lang.InputInfo), "User_StartedOn_Description"), PlaceHolder(typeof(Lang.InputInfo), "User_StartedOn_PlaceHolder")]
		[Display(Name = "User_StartedOn_Label", ResourceType = typeof(Lang.InputInfo))]
		[SupportsModelBinding]
		public DateTime? StartedOn { get; set; }
		
		[DataMember]
		[DisplayFormat(DataFormatString = "{0:yyyy-MM-dd}", ApplyFormatInEditMode = true)]
		[FieldDescription(typeof(Lang.InputInfo), "User_ExpiresOn_Description"), PlaceHolder(typeof(Lang.InputInfo), "User_ExpiresOn_PlaceHolder")]
		[Display(Name = "User_ExpiresOn_Label", ResourceType = typeof(Lang.InputInfo))]
		[SupportsModelBinding]
		public DateTime? ExpiresOn { get; set; }
		
		[DataMember]
		[FieldDescription(typeof(Lang.InputInfo), "User_IsMaster_Description"), PlaceHolder(typeof(Lang.InputInfo), "User_IsMaster_PlaceHolder")]
		[Display(Name = "User_IsMaster_Label", ResourceType = typeof(Lang.InputInfo))]
		[SupportsModelBinding]
		public bool IsMaster { get; set; }
		
		[DataMember]
		[FieldDescription(typeof(Lang.InputInfo), "User_IsSupervisor_Description"), PlaceHolder(typeof(Lang.InputInfo), "User_IsSupervisor_PlaceHolder")]
		[Display(Name = "User_IsSupervisor_Label", ResourceType = typeof(Lang.InputInfo))]
		[SupportsModelBinding]
		public bool IsSupervisor { get; set; }
		
		[DataMember]
		[FieldDescription(typeof(Lang.InputInfo), "User_IsSecurity_Description"), PlaceHolder(typeof(Lang.InputInfo), "User_IsSecurity_PlaceHolder")]
		[Display(Name = "User_IsSecurity_Label", ResourceType = typeof(Lang.InputInfo))]
		[SupportsModelBinding]
		public bool IsSecurity { get; set; }
		
		[DataMember]
		[FieldDescription(typeof(Lang.InputInfo), "User_FirstCardInEnabled_Description"), PlaceHolder(typeof(Lang.InputInfo), "User_FirstCardInEnabled_PlaceHolder")]
		[Display(Name = "User_FirstCardInEnabled_Label", ResourceType = typeof(Lang.InputInfo))]
		[SupportsModelBinding]
		public bool FirstCardInEnabled { get; set; }
		
		[DataMember]
		[FieldDescription(typeof(Lang.InputInfo), "User_HandicapOpener_Description"), PlaceHolder(typeof(Lang.InputInfo), "User_HandicapOpener_PlaceHolder")]
		[Display(Name = "User_HandicapOpener_Label", ResourceType = typeof(Lang.InputInfo))]
		[SupportsModelBinding]
		public bool HandicapOpener { get; set; }

		/// <summary>
		/// DefaultValue is only metadata here, and the bool starts as false because that is the
		/// default for the type.
		/// </summary>
		[DataMember]
		[DefaultValue(false)]
		[FieldDescription(typeof(Lang.InputInfo), "User_CanTripleSwipe_Description"), PlaceHolder(typeof(Lang.InputInfo), "User_CanTripleSwipe_PlaceHolder")]
		[Display(Name = "User_CanTripleSwipe_Label", ResourceType = typeof(Lang.InputInfo))]
		[SupportsModelBinding]
		public bool CanTripleSwipe { get; set; }

		[DataMember]
		[DefaultValue(false)]
		[FieldDescription(typeof(Lang.InputInfo), "User_CanDisengageEmergencyAlarm_Description"), PlaceHolder(typeof(Lang.InputInfo), "User_CanDisengageEmergencyAlarm_PlaceHolder")]
		[Display(Name = "User_CanDisengageEmergencyAlarm_Label", ResourceType = typeof(Lang.InputInfo))]
		[SupportsModelBinding]
		public bool CanDisengageEmergencyAlarm { get; set; }

		[IgnoreDataMember]
		[JsonIgnore]
		[Bindable(false)]
		public virtual SecurityLevel SecurityLevel { get; set; }
		
		/// <summary>
		/// Required has no effect on a non-nullable int, which always has a value, so any check for
		/// a missing security level has to happen elsewhere.
		/// </summary>
		[ForeignKey("SecurityLevel")]
		[DataMember]
		[Bindable(false)]
		[Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
		[FieldDescription(typeof(Lang.InputInfo), "User_SecurityLevelId_Description"), PlaceHolder(typeof(Lang.InputInfo), "User_SecurityLevelId_PlaceHolder")]
		[Display(Name = "User_SecurityLevelId_Label", ResourceType = typeof(Lang.InputInfo))]
		[SupportsModelBinding]
		public int SecurityLevelId { get; set; }

		/// <summary>
		/// A non-null value marks the user as soft-deleted; clearing it restores the user.
		/// </summary>
		[DataMember]
		[Bindable(false)]
		public DateTime? DeletedOn { get; set; }
		
		/// <summary>
		/// Computed from DeletedOn on each read and never stored, serialized or bound.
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
					return false;
				else
					return true;
			}
		}
		
		/// <summary>
		/// Row version for optimistic concurrency: a save fails if the row changed after this
		/// instance was read.
		/// </summary>
		[ConcurrencyCheck]
		[Timestamp]
		public byte[] TimeStamp { get; set; }

		/// <summary>
		/// The image strings are serialized but not mapped, so they exist only on instances where
		/// something fills them and are not saved.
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

		[IgnorePanelChange]
		[DataMember]
		[SupportsModelBinding]
		public ObjectSource UserSource { get; set; }
		
		/// <summary>
		/// The directory-sync fields are persisted and serialized but excluded from panel change
		/// tracking, so syncing them does not count as a panel change.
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
		/// DefaultValue does not initialize the property, so Notes stays null on new instances
		/// unless it is set.
		/// </summary>
		[DefaultValue("")]
		[DataMember]
		public string Notes { get; set; }
		
		[IgnoreDataMember]
		[JsonIgnore]
		[Bindable(false)]
		public virtual Customer Customer { get; set; }
		
		/// <summary>
		/// The foreign key to the owning customer, which is serialized while the Customer object
		/// itself is not.
		/// </summary>
		[Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation)), DisplayName("Customer")]
		[ForeignKey("Customer")]
		[DataMember]
		[Bindable(false)]
		public int CustomerId { get; set; }
		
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
		
		/// <summary>
		/// Unlike the other collections this one has no Bindable(false), and GetPartitionIds reads
		/// it directly as the in-memory part of its result.
		/// </summary>
		[IgnoreDataMember]
		[JsonIgnore]
		public virtual ICollection<UserPartitions> Partitions { get; set; }
	}
}
