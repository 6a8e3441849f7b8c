/*
 * Card is the stored credential entity. It holds a site code and card number, or a PIN, along with
 * the owning customer, the optional user, and links to mobile and directory credential
 * configurations. The card number is stored as a signed int, and UnsignedCardNumber reads and
 * writes the same 32 bits as a uint, so numbers above int.MaxValue round-trip; DisplayName and
 * FullDisplay build their text from Name, SiteCode and that unsigned value. The constructors set
 * CardSource and choose CredentialType, either from the caller or from the site code, and only the
 * two-argument constructor marks a card as PIN-only. Soft deletion exists only as DeletedOn, with
 * Deleted derived from it, and GetPartitionIds finds partitions through the card's user rather
 * than through the card itself.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Runtime.Serialization;

using CommonValidators;

using Newtonsoft.Json;

using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db.EntraID;
using ProtectorNet.Lang;
using ProtectorNet.PanelChangeTracker;

using InputInfo = ProtectorNet.Lang.InputInfo;

namespace ProtectorNet.Db
{
    /// <summary>
    /// Card Database Object
    /// </summary>
    [Serializable]
    [DataContract]
    public class Card : ISoftDeletable, IAmVersioned, IActor, IAffectPanelChanges, IBelongToManyPartitions, ProtectorNet.Auth.Abstract.ITokenEntity
    {
        /// <summary>
        /// Returns a list of partitions that the card is a part of
        /// </summary>
        /// <param name="dbContext"></param>
        /// <returns></returns>
        public IEnumerable<int> GetPartitionIds(MainDatabaseContext dbContext)
        {
            // Pairs every partition with each of its users, keeps the pairs whose user Id equals
            // this card's UserId, and projects the partition Id; ToList runs the query at once, so
            // the caller gets a materialized list rather than a deferred query still bound to the
            // context.
            return dbContext.Partitions
                .SelectMany(p => p.Users, (p, u) => new { p, u })
                .Where(h => h.u.UserId == UserId)
                .Select(h => h.p.Id)
                .ToList();
        }

        /// <inheritdoc />
        [IgnoreDataMember]
        [JsonIgnore]
        [NotMapped]
        public PanelChangeAffectsMethod AffectsChanges => PanelChangeAffectsMethod.Both;

        /// <summary>
        /// DisplayName used in reports
        /// </summary>
        [IgnorePanelChange]
        public string DisplayName
        {
            // Picks one label in this order: a non-empty Name wins outright, then PIN-only cards
            // get an empty string, and every other card falls back to the site code and the
            // unsigned card number.
            get
            {
                // string.IsNullOrEmpty treats null and "" alike, but a whitespace name such as " "
                // is not empty and is returned as the label.
                if (!string.IsNullOrEmpty(Name))
                    return Name;

                // Only reached when Name is null or empty; the test reads CredentialType, not the
                // PinOnly flag, so a card whose two markers disagree follows CredentialType here.
                if (CredentialType == CredentialType.PinOnly)
                    return "";

                // Uses the unsigned view so that stored negatives print as their intended value:
                // SiteCode 12 with a stored CardNumber of -1 yields "12-4294967295".
                return $"{SiteCode}-{UnsignedCardNumber}";
            }
        }

        /// <summary>
        /// Name of the card holder
        /// Example: John Doe, etc
        /// </summary>
        [DataMember]
        [StringLength(60, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~')]
        [Bindable(true)]
        [IgnorePanelChange]
        public string Name { get; set; }

        /// <summary>
        /// internally assigned unique identification number for Card Entity;
        /// Each Card has a single card number, site code, user, customer and pin number;
        /// Key value for primary index; Linking column for related tables
        /// </summary>
        [Key]
        [DataMember]
        [Bindable(false)]
        public int Id { get; set; }

        /// <summary>
        /// Computed on every read and neither stored nor serialized; unlike DisplayName, it keeps
        /// the name and appends the number after it instead of choosing one or the other.
        /// </summary>
        [NotMapped]
        [IgnoreDataMember]
        [JsonIgnore]
        [IgnorePanelChange]
        public string FullDisplay
        {
            get
            {
                // Adds the trailing space only when a name exists, so an unnamed card's text
                // starts directly with the number.
                var nameString = (string.IsNullOrEmpty(Name)) ? "" : Name + " ";
                switch (CredentialType)
                {
                    // Only the Both type shows the site code: Name "Lobby", SiteCode 5 and card
                    // number 1001 give "Lobby 5-1001".
                    case CredentialType.CardAndPin:
                        return $"{nameString}{SiteCode}-{UnsignedCardNumber}";
                    // Every other type, including PinOnly and MobilePhone, shows only the unsigned
                    // card number, for example "Lobby 1001", or "1001" with no name.
                    default:
                        return $"{nameString}{UnsignedCardNumber}";
                }
            }
        }

        /// <summary>
        /// The date and time the credential was assigned to a user. Set to NULL for unassigned.
        /// </summary>
        [DataMember]
        [Bindable(false)]
        [IgnorePanelChange]
        public DateTime? AssignedOn { get; set; }

        /// <summary>
        /// unassigned date for the card
        /// </summary>
        [DataMember]
        [Bindable(false)]
        [IgnorePanelChange]
        public DateTime? UnassignedOn { get; set; }

        /// <summary>
        /// Site # for this card
        /// field is required and must be whole number &gt;= 0
        /// </summary>
        [Range(0, UInt16.MaxValue, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [FieldDescription(typeof(InputInfo), "Card_SiteCode_Description")]
        [PlaceHolder(typeof(InputInfo), "Card_SiteCode_PlaceHolder")]
        [Display(Name = "Card_SiteCode_Label", ResourceType = typeof(InputInfo))]
        public int SiteCode { get; set; }

        /// <summary>
        /// actual card number for this credential on the system
        /// </summary>
        [Range(1, UInt32.MaxValue, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [FieldDescription(typeof(InputInfo), "Card_CardNumber_Description")]
        [PlaceHolder(typeof(InputInfo), "Card_CardNumber_PlaceHolder")]
        [Display(Name = "Card_CardNumber_Label", ResourceType = typeof(InputInfo))]
        public int CardNumber { get; set; }

        /// <summary>
        /// Unsigned view over the same storage as CardNumber; it is not mapped or serialized, so
        /// every read and write passes through CardNumber.
        /// </summary>
        [NotMapped]
        [IgnoreDataMember]
        [JsonIgnore]
        public uint UnsignedCardNumber
        {
            // Reinterprets the bits without a range check: a stored -1294967296 reads back as
            // 3000000000.
            get => (uint)CardNumber;
            // unchecked keeps values above int.MaxValue from throwing in a checked context;
            // 3000000000 is stored as -1294967296, and the getter restores it.
            set => CardNumber = unchecked((int)value);
        }

        /// <summary>
        /// designation identifying if the card is a pin only card.
        /// field is required and boolean
        /// </summary>
        [DataMember]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [FieldDescription(typeof(InputInfo), "Card_PinOnly_Description")]
        [PlaceHolder(typeof(InputInfo), "Card_PinOnly_PlaceHolder")]
        [Display(Name = "Card_PinOnly_Label", ResourceType = typeof(InputInfo))]
        public bool PinOnly { get; set; }

        /// <summary>
        /// pin number associated to this card
        /// field is sometimes optional and must be encrypted
        /// </summary>
        [JsonIgnore]
        [IgnoreDataMember]
        [Range(1, 999999999, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
        [FieldDescription(typeof(InputInfo), "Card_PinNumber_Description")]
        [PlaceHolder(typeof(InputInfo), "Card_PinNumber_PlaceHolder")]
        [Display(Name = "Card_PinNumber_Label", ResourceType = typeof(InputInfo))]
        public int PinNumber { get; set; }

        /// <summary>
        /// Boolean indicating whether the entity has been deleted.
        /// </summary>
        [JsonIgnore]
        [IgnoreDataMember]
        [NotMapped]
        [Bindable(false)]
        public bool Deleted => DeletedOn.HasValue;

        /// <summary>
        /// deletion date for the entity
        /// </summary>
        [JsonIgnore]
        [IgnoreDataMember]
        [Bindable(false)]
        public DateTime? DeletedOn { get; set; }

        #region IAmVersioned Implementation

        /// <summary>
        /// timestamp for the last update to the data
        /// </summary>
        [ConcurrencyCheck]
        [Timestamp]
        [IgnorePanelChange]
        public byte[] TimeStamp { get; set; }

        #endregion IAmVersioned Implementation

        #region Disable Card

        /// <summary>
        /// Marks card as disabled. Occurs when:
        /// 
        /// - Card is soft deleted
        /// - Card is removed from customer
        /// - Card is assigned to not-wireless panel
        /// - Card is marked as disabled
        /// </summary>
        [DataMember]
        public bool Disabled { get; set; }

        #endregion

        /// <summary>
        /// DefaultValue only describes the default; the value itself is assigned to
        /// CreatedLocallyOnThisApp by each constructor.
        /// </summary>
        [IgnorePanelChange]
        [DataMember]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DefaultValue(ObjectSource.Local)]
        public ObjectSource CardSource { get; set; }

        #region TorneTra Mobile Credentialing

        /// <summary>
        /// Credential type - SiteCode, CardNumber or Both
        /// </summary>
        public CredentialType CredentialType { get; set; }

        /// <summary>
        /// CredentialBitString used to register mobile credential with BrataNo
        /// </summary>
        [DataMember]
        public string CredentialBitString { get; set; }

        /// <summary>
        /// Credential type passed to BrataNo - Employee, Visitor, etc
        /// </summary>
        [DataMember]
        [DefaultValue(CardType.HIDStandard)]
        public CardType CardType { get; set; }

        /// <summary>
        /// Nullable, so a card without this external site identifier stores null rather than 0; it
        /// and the next three properties are marked IgnorePanelChange.
        /// </summary>
        [DataMember]
        [IgnorePanelChange]
        public long? StidSiteId { get; set; }

        /// <summary>
        /// Nullable for the same reason as StidSiteId, so an unset identifier stays distinct from
        /// an identifier of 0.
        /// </summary>
        [DataMember]
        [IgnorePanelChange]
        public long? StidCardId { get; set; }

        [DataMember]
        [IgnorePanelChange]
        public StidTypeEnum? StidType { get; set; }

        /// <summary>
        /// No constructor assigns this property, so a new card holds the enum's zero value; the
        /// DefaultValue attribute does not set it.
        /// </summary>
        [DataMember]
        [IgnorePanelChange]
        [DefaultValue(CredentialAction.NONE)]
        public CredentialAction CredentialAction { get; set; }

        /// <summary>
        /// Nullable timestamps that stay null until set; unlike the identifiers above, this
        /// property and LastCardSwiped carry no IgnorePanelChange marker.
        /// </summary>
        [DataMember]
        public DateTime? LastAccessGranted { get; set; }

        [DataMember]
        public DateTime? LastCardSwiped { get; set; }

        #endregion

        #region Kaba Card Details

        /// <summary>
        /// Kaba Credential Unique identifier - for mobile credentials
        /// </summary>
        [DataMember]
        [IgnorePanelChange]
        public string KabaCredentialId { get; set; }

        #endregion

        #region Suprema Integration

        /// <summary>
        /// Registration Token used to issue mobile credential for a Suprema Card
        /// </summary>
        [DataMember]
        public string TorneTraRegristrationToken { get; set; }

        /// <summary>
        /// List of Suprema Credentials associated with this Card
        /// </summary>
        [JsonIgnore]
        [DataMember]
        [IgnorePanelChange]
        public virtual ICollection<SupremaCredential> SupremaCredentials { get; set; }

        #endregion

        #region LDAP Integration

        /// <summary>
        ///     Foreign Key for the LDAP field
        /// </summary>
        [DisplayName("User")] 
        [DataMember]
        [ForeignKey("LDAPField")]
        public int? LDAPFieldId { get; set; }

        /// <summary>
        /// LDAP Search field for this card (used to search for employee mobile)
        /// </summary>
        [JsonIgnore]
        [IgnoreDataMember]
        public virtual LDAPCredentialConfigurationItem LDAPField { get; set; }

        #endregion

        #region Entra ID (Azure AD) Integration

        /// <summary>
        /// Foreign key of the Entra ID credential configuration for this card
        /// </summary>
        [DataMember]
        public int? EntraConfigId { get; set; }

        /// <summary>
        /// Entra ID (Azure AD) Card configuration for this card (used to search for employee's mobile)
        /// </summary>
        public virtual EntraIDCredentialConfiguration? EntraConfig { get; set; }

        #endregion

        #region Customer

        /// <summary>
        /// Foreign key the Customer for this card
        /// </summary>
        [DisplayName("Customer")] 
        [DataMember]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [ForeignKey("Customer")]
        public int CustomerId { get; set; }

        /// <summary>
        /// Customer related to this card - for org scoping of data
        /// </summary>
        [JsonIgnore]
        [IgnoreDataMember]
        public virtual Customer Customer { get; set; }

        #endregion

        #region User

        /// <summary>
        /// Foreign key User for this card
        /// </summary>
        [DisplayName("User")] 
        [DataMember]
        [ForeignKey("User")]
        public int? UserId { get; set; }

        /// <summary>
        /// User that this card belongs to
        /// </summary>
        [JsonIgnore]
        [IgnoreDataMember]
        public virtual User User { get; set; }

        #endregion

        #region Mobile

        /// <summary>
        /// mobile credential record for this card
        /// </summary>
        [JsonIgnore]
        [IgnoreDataMember]
        public virtual MobileCredential MobileCredential { get; set; }

        #endregion

        /// <summary>
        /// full featured constructor for a card entity
        /// </summary>
        /// <param name="customerId"></param>
        /// <param name="siteCode"></param>
        /// <param name="cardNumber"></param>
        /// <param name="pinNumber"></param>
        /// <param name="type"></param>
        public Card(int customerId, int siteCode, uint cardNumber, int pinNumber, CredentialType? type = null)
        {
            // Assigns the fields directly; the Range and Required attributes on these properties
            // are checked only when a data-annotations validator runs over the object.
            CustomerId = customerId;
            SiteCode = siteCode;
            PinNumber = pinNumber;
            // Same unchecked reinterpretation as the UnsignedCardNumber setter, so any uint card
            // number fits into the int property.
            CardNumber = unchecked((int)cardNumber);

            // This constructor always leaves PinOnly false; the two-argument constructor is the
            // one that sets both PIN-only markers.
            PinOnly = false;

            CardSource = ObjectSource.Local;
            // An explicit type always wins; the site-code rule below applies only when type is
            // null.
            if (type != null)
                CredentialType = (CredentialType)type;
            else
            {
                // Site code 60000 selects MobilePhone and any other value selects Both, so Card(1,
                // 60000, 42, 0) is a mobile card while Card(1, 12, 42, 0) is a Both card.
                switch (siteCode)
                {
                    case 60000:
                        CredentialType = CredentialType.MobileCredential;
                        break;
                    default:
                        CredentialType = CredentialType.CardAndPin;
                        break;
                }
            }
        }
        
        /// <summary>
        /// especially made constructor for pin only scenario
        /// </summary>
        /// <param name="customerId"></param>
        /// <param name="pinNumber"></param>
        public Card(int customerId, int pinNumber)
        {
            CustomerId = customerId;

            // pin only cards have a site code and card number hard coded to prevent their 
            // presence in a card list as potential false positives (the site code and the card number would match the pin number entered)
            SiteCode = 0;
            PinNumber = pinNumber;
            CardNumber = pinNumber;

            // Sets both PIN-only markers together; with an empty Name, DisplayName then returns an
            // empty label through the CredentialType check.
            PinOnly = true;
            CardSource = ObjectSource.Local;
            CredentialType = CredentialType.PinOnly;
        }

        /// <summary>
        /// default constructor
        /// </summary>
        public Card()
        {
            // Only CardSource is set here; CredentialType, CardType, CredentialAction and the
            // numeric fields keep their zero defaults until an initializer, a binder or the
            // database fills them.
            CardSource = ObjectSource.Local;
        }
    }
}
