/*
 * Customer is the single entity row that holds one account's settings: account identity, dealer
 * contact details, communication-server endpoint, database-size and purge notification options,
 * card and QR defaults, LDAP options, key material and EF navigation collections. Attributes on
 * each property drive several separate mechanisms. DataMember opts a property into the data
 * contract, and Json.NET honours the same opt-in for DataContract classes. DataAnnotations
 * attributes validate bound input, with messages drawn from the Validation resources, and
 * SupportsModelBinding marks what the binder may set. IgnorePanelChange removes a property from
 * panel change tracking. The two constructors seed defaults that the DefaultValue attributes only
 * describe.
 */
using WebPush;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel;
using Validation = ProtectorNet.Lang.Validation;
using InputInfo = ProtectorNet.Lang.InputInfo;
using Newtonsoft.Json;
using ModelBinder = ProtectorNet.ModelBinder;
using ProtectorNet.CommonActors;
using CommonValidators;
using PanelChangeTracker = ProtectorNet.PanelChangeTracker;
using ProtectorNet.PanelChangeTracker;

namespace ProtectorNet.Db
{
    /// <summary>
    /// Account-wide settings row. Only members marked DataMember are serialized, and those tagged
    /// IgnorePanelChange are left out of panel change tracking.
    /// </summary>
    [DataContract]
    public sealed class Customer : IDisplayable, IAmVersioned, IActor, PanelChangeTracker.IAffectPanelChanges, ICustomerInfo
    {
        /// <summary>
        /// Fixed to Database, so changes to tracked members of this class are handled by the
        /// database path rather than per panel.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public PanelChangeAffectsMethod AffectsChanges { get { return PanelChangeAffectsMethod.Database; } }

        #region Basic info

        /// <summary>
        /// [Key] makes this the EF primary key. It has no IgnorePanelChange, so unlike most
        /// basic-info fields it stays visible to panel change tracking.
        /// </summary>
        [DataMember]
        [Key]
        public int Id { get; set; }

        /// <summary>
        /// StringLength allows 2 to 30 characters, so "A" or a 31-character value fails. Without
        /// Required, a null value passes this check, because StringLength treats null as valid.
        /// </summary>
        [DataMember]
        [FieldDescription(typeof(InputInfo), nameof(InputInfo.SystemSettings_AccountNumber_Description))]
        [PlaceHolder(typeof(InputInfo), nameof(InputInfo.SystemSettings_AccountNumber_PlaceHolder))]
        [Display(
            Name = nameof(InputInfo.SystemSettings_AccountNumber_Label),
            ResourceType = typeof(InputInfo)
        )]
        [StringLength(30, MinimumLength = 2,
            ErrorMessageResourceName = "AttributeStringLength",
            ErrorMessageResourceType = typeof(Validation))]
        [ModelBinder.SupportsModelBinding]
        [IgnorePanelChange]
        public string AccountNumber { get; set; }

        /// <summary>
        /// FKey, LKey, DKey and SKey are serialized byte arrays kept out of panel tracking. The
        /// second constructor assigns FKey, DKey and LKey from its arguments, in that parameter
        /// order, while SKey is never assigned in this class.
        /// </summary>
        [DataMember]
        [IgnorePanelChange]
        public byte[] FKey { get; set; }

        [DataMember]
        [IgnorePanelChange]
        public byte[] LKey { get; set; }

        [DataMember]
        [IgnorePanelChange]
        public byte[] DKey { get; set; }

        [DataMember]
        [IgnorePanelChange]
        public byte[] SKey { get; set; }

        /// <summary>
        /// The camera (recording) licence's response key, as SKey is the access-control one.
        /// </summary>
        [DataMember]
        [IgnorePanelChange]
        public byte[] RKey { get; set; }

        /// <summary>
        /// Unlike the byte-array keys around it, this one is a string. It is still part of the data
        /// contract.
        /// </summary>
        [DataMember]
        [IgnorePanelChange]
        public string ADKey { get; set; }

        /// <summary>
        /// Not serialized. Only the second constructor sets it, to DateTime.UtcNow. An instance
        /// made with the parameterless constructor keeps default(DateTime) until something else
        /// assigns it.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        [IgnorePanelChange]
        public DateTime OriginalLicenseStartDate { get; set; }

        /// <summary>
        /// Required rejects null and empty strings, and the same 18-character list used by
        /// Description and DealerName goes to MayNotContainValidator.
        /// </summary>
        [DataMember]
        [Required(ErrorMessageResourceName = "AttributeRequired",
            ErrorMessageResourceType = typeof(Validation))]
        [CommonValidators.MayNotContainValidator(new[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~' })]

        [ModelBinder.SupportsModelBinding]
        [IgnorePanelChange]
        public string Name { get; set; }

        /// <summary>
        /// Shares Name's character list but has no Required attribute, so the field may be left
        /// unset.
        /// </summary>
        [DataMember]
        [CommonValidators.MayNotContainValidator(new[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~' })]
        [ModelBinder.SupportsModelBinding]
        [IgnorePanelChange]
        public string Description { get; set; }

        /// <summary>
        /// Required can never fail on a non-nullable bool, because it always holds true or false.
        /// Both constructors start it at true.
        /// </summary>
        [DataMember]
        [Required(ErrorMessageResourceName = "AttributeRequired",
        ErrorMessageResourceType = typeof(Validation))]
        [FieldDescription(typeof(InputInfo), nameof(InputInfo.SystemSettings_SecureManualPin_Description))]
        [PlaceHolder(typeof(InputInfo), nameof(InputInfo.SystemSettings_SecureManualPin_PlaceHolder))]
        [Display(
        Name = nameof(InputInfo.SystemSettings_SecureManualPin_Label),
        ResourceType = typeof(InputInfo))]
        [ModelBinder.SupportsModelBinding]
        [IgnorePanelChange]
        public bool SecureManualPin { get; set; }

        /// <summary>
        /// Has no attributes, so it is outside the data contract and Json.NET's opt-in. It also
        /// lacks SupportsModelBinding and stays visible to panel change tracking.
        /// </summary>
        public bool AllowDuplicatePINs { get; set; }

        /// <summary>
        /// Row version checked by EF Core on update; a save against a stale value raises a
        /// concurrency exception instead of overwriting the newer row.
        /// </summary>
        [ConcurrencyCheck]
        [Timestamp]
        [IgnorePanelChange]
        public byte[] TimeStamp { get; set; }
        #endregion

        #region Dealer info

        /// <summary>
        /// Capped at 255 characters with no minimum, and it shares the forbidden-character list
        /// with Name.
        /// </summary>
        [StringLength(255, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [FieldDescription(typeof(InputInfo), nameof(InputInfo.Customer_DealerName_Description))]
        [PlaceHolder(typeof(InputInfo), nameof(InputInfo.Customer_DealerName_PlaceHolder))]
        [Display(
        Name = nameof(InputInfo.Customer_DealerName_Label),
        ResourceType = typeof(InputInfo))]
        [CommonValidators.MayNotContainValidator(new[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~' })]
        [ModelBinder.SupportsModelBinding]
        [IgnorePanelChange]
        public string DealerName { get; set; }

        /// <summary>
        /// Must be 7 to 16 characters long and also pass the Numeric validator. For example, a
        /// six-digit number fails the length check before anything else matters.
        /// </summary>
        [DataMember]
        [FieldDescription(typeof(InputInfo), nameof(InputInfo.Customer_DealerPhoneNumber_Description))]
        [PlaceHolder(typeof(InputInfo), nameof(InputInfo.Customer_DealerPhoneNumber_PlaceHolder))]
        [Display(
        Name = nameof(InputInfo.Customer_DealerPhoneNumber_Label),
        ResourceType = typeof(InputInfo))]
        [StringLength(16, MinimumLength = 7, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [CommonValidators.Numeric()]
        [ModelBinder.SupportsModelBinding]
        [IgnorePanelChange]
        public string DealerPhoneNumber { get; set; }

        /// <summary>
        /// Only the 255-character length limit is applied here. No format check is attached to this
        /// property.
        /// </summary>
        [DataMember]
        [FieldDescription(typeof(InputInfo), nameof(InputInfo.Customer_DealerEmail_Description))]
        [PlaceHolder(typeof(InputInfo), nameof(InputInfo.Customer_DealerEmail_PlaceHolder))]
        [Display(
        Name = nameof(InputInfo.Customer_DealerEmail_Label),
        ResourceType = typeof(InputInfo))]
        [StringLength(255, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [ModelBinder.SupportsModelBinding]
        [IgnorePanelChange]
        public string DealerEmail { get; set; }

        /// <summary>
        /// As with DealerEmail, the only check is a 255-character maximum.
        /// </summary>
        [DataMember]
        [FieldDescription(typeof(InputInfo), nameof(InputInfo.Customer_DealerWebsite_Description))]
        [PlaceHolder(typeof(InputInfo), nameof(InputInfo.Customer_DealerWebsite_PlaceHolder))]
        [Display(
        Name = nameof(InputInfo.Customer_DealerWebsite_Label),
        ResourceType = typeof(InputInfo))]
        [StringLength(255, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [ModelBinder.SupportsModelBinding]
        [IgnorePanelChange]
        public string DealerWebsite { get; set; }

        /// <summary>
        /// Neither constructor sets it, so a new instance holds null and fails Required until a
        /// value is bound. The Display name is given as a string literal rather than through
        /// nameof, so renaming the resource will not be caught at compile time. It has no
        /// IgnorePanelChange, so edits reach panel change tracking.
        /// </summary>
        [DataMember]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [StringLength(64, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [Display(ResourceType = typeof(InputInfo), Name = "CommunicationServer_ServerAddress_Label")]
        [PlaceHolder(typeof(InputInfo), nameof(InputInfo.CommunicationServer_ServerAddress_PlaceHolder))]
        [FieldDescription(typeof(InputInfo), nameof(InputInfo.CommunicationServer_ServerAddress_Description))]
        [ModelBinder.SupportsModelBinding]
        public string ServerAddress { get; set; }

        /// <summary>
        /// Bounded 1 to 65535 (0xFFFF), the valid TCP port range; 0 is rejected.
        /// </summary>
        [DataMember]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [Range(1, 0xFFFF, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
        [Display(ResourceType = typeof(InputInfo), Name = "CommunicationServer_ServerPort_Label")]
        [FieldDescription(typeof(InputInfo), nameof(InputInfo.CommunicationServer_ServerPort_Description))]
        [PlaceHolder(typeof(InputInfo), nameof(InputInfo.CommunicationServer_ServerPort_PlaceHolder))]
        [ModelBinder.SupportsModelBinding]
        public int ServerPort { get; set; }

        /// <summary>
        /// Required is a no-op on this non-nullable bool. DefaultValue(true) is only metadata here.
        /// </summary>
        [DataMember]
        [ModelBinder.SupportsModelBinding]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DefaultValue(true)]
        [IgnorePanelChange]
        public bool NotifyDealerOfLicenseExpiry { get; set; }

        /// <summary>
        /// Same pattern as the dealer flag above: Required on a bool, with DefaultValue(true) as
        /// metadata only.
        /// </summary>
        [DataMember]
        [ModelBinder.SupportsModelBinding]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DefaultValue(true)]
        [IgnorePanelChange]
        public bool NotifySystemAdminOfLicenseExpiry { get; set; }

        /// <summary>
        /// Part of the database-size notification group with the two flags below. None of the three
        /// assigns its default on its own.
        /// </summary>
        [DataMember]
        [ModelBinder.SupportsModelBinding]
        [DefaultValue(true)]
        [IgnorePanelChange]
        public bool ShowDatabaseSizeBanner { get; set; }

        /// <summary>
        /// Not assigned by either constructor, so it begins false.
        /// </summary>
        [DataMember]
        [ModelBinder.SupportsModelBinding]
        [DefaultValue(true)]
        [IgnorePanelChange]
        public bool NotifySystemAdminOfDatabaseSize { get; set; }

        /// <summary>
        /// The parameterless constructor sets this to true. The second constructor does not, so
        /// instances built that way start with it false.
        /// </summary>
        [DataMember]
        [ModelBinder.SupportsModelBinding]
        [DefaultValue(true)]
        [IgnorePanelChange]
        public bool NotifyDealerOfDatabaseSize { get; set; }

        /// <summary>
        /// Percentage threshold, 1 to 99, defaulting to 80; 0 and 100 are both refused by
        /// validation.
        /// </summary>
        [DataMember]
        [ModelBinder.SupportsModelBinding]
        [Range(1, 99, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
        [DefaultValue(80)]
        [IgnorePanelChange]
        public int DatabaseNotifyPercent { get; set; }

        /// <summary>
        /// Measured in hours: the range allows up to two weeks (24 * 14 = 336) and the default is
        /// one week (24 * 7 = 168).
        /// </summary>
        [DataMember]
        [ModelBinder.SupportsModelBinding]
        [Range(1, (24 * 14), ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
        [DefaultValue(24 * 7)]
        [IgnorePanelChange]
        public int DatabaseNotifyFrequency { get; set; }

        /// <summary>
        /// Nullable and assigned by neither constructor, so it stays null until set elsewhere.
        /// </summary>
        [DataMember]
        [ModelBinder.SupportsModelBinding]
        [IgnorePanelChange]
        public DateTime? LastDatabaseNotify { get; set; }

        /// <summary>
        /// Nullable, so the purge day can be left unset. Neither constructor assigns it.
        /// </summary>
        [DataMember]
        [ModelBinder.SupportsModelBinding]
        [IgnorePanelChange]
        public DayOfWeekMultiSelection? PurgeDay { get; set; }

        /// <summary>
        /// Nullable DateTime with no validation attached. Neither constructor assigns it.
        /// </summary>
        [DataMember]
        [ModelBinder.SupportsModelBinding]
        [IgnorePanelChange]
        public DateTime? PurgeTime { get; set; }

        /// <summary>
        /// Bool flag for purge notifications. It starts false in both constructors.
        /// </summary>
        [DataMember]
        [ModelBinder.SupportsModelBinding]
        [IgnorePanelChange]
        public bool IsPurgeNotificationEnabled { get; set; }

        /// <summary>
        /// Serialized but, unlike the purge fields above it, lacks SupportsModelBinding.
        /// </summary>
        [DataMember]
        [IgnorePanelChange]
        public DateTime? PurgeSetup { get; set; }

        /// <summary>
        /// There is no Range here, so negative values are not rejected by validation. It lacks
        /// IgnorePanelChange, so changes are tracked. Both constructors leave it at 0.
        /// </summary>
        [DataMember]
        [ModelBinder.SupportsModelBinding]
        public long NotificationLimit { get; set; }

        /// <summary>
        /// Same shape as NotificationLimit: no range check, tracked, and 0 until assigned.
        /// </summary>
        [DataMember]
        [ModelBinder.SupportsModelBinding]
        public long NotificationPurgeBatch { get; set; }


        /// <summary>
        /// Tracked by panel change tracking and false until assigned.
        /// </summary>
        [DataMember]
        [ModelBinder.SupportsModelBinding]
        public bool StorePurgedNotifications { get; set; }

        /// <summary>
        /// The bytes the stored notification snapshots may take; 0 sets no limit.
        /// </summary>
        [DataMember]
        [ModelBinder.SupportsModelBinding]
        [IgnorePanelChange]
        public long SnapshotSpaceLimit { get; set; }

        /// <summary>
        /// Nullable, so an unset value skips the range check; a set value must lie between 1 and
        /// 65535.
        /// </summary>
        [DataMember]
        [ModelBinder.SupportsModelBinding]
        [Range(1, 0xFFFF, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
        [IgnorePanelChange]
        public int? DefaultSiteCode { get; set; }

        /// <summary>
        /// DefaultValue does not assign, and neither constructor sets this property, so a new
        /// instance holds the enum's zero value. That is HIDStandard only if HIDStandard is the
        /// zero member.
        /// </summary>
        [DataMember]
        [ModelBinder.SupportsModelBinding]
        [DefaultValue(CardType.HIDStandard)]
        public CardType DefaultCardFormat { get; set; }

        /// <summary>
        /// Unlike DefaultSiteCode, no Range attribute bounds this value, and it is tracked for
        /// panel changes.
        /// </summary>
        [DataMember]
        [ModelBinder.SupportsModelBinding]
        public int? DefaultQRSiteCode { get; set; }

        /// <summary>
        /// No check in this class keeps QRCardNumberMin at or below QRCardNumberMax. Both are
        /// nullable and unbounded.
        /// </summary>
        [DataMember]
        [ModelBinder.SupportsModelBinding]
        public int? QRCardNumberMin { get; set; }

        [DataMember]
        [ModelBinder.SupportsModelBinding]
        public int? QRCardNumberMax { get; set; }

        /// <summary>
        /// Tracked for panel changes, and it starts at the enum's zero value because neither
        /// constructor assigns it.
        /// </summary>
        [DataMember]
        [ModelBinder.SupportsModelBinding]
        public QREncoder QREncoder { get; set; }
        #endregion

        #region LDAP settings
        /// <summary>
        /// Left out of both serializers and panel tracking.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        [IgnorePanelChange]
        public DateTime? LUL { get; set; }

        /// <summary>
        /// LDAPEnabled is derived from this value. Setting it to null or an empty string turns LDAP
        /// off, while any non-empty text, even whitespace, turns it on.
        /// </summary>
        [DataMember]
        [ModelBinder.SupportsModelBinding]
        [IgnorePanelChange]
        public string LDAPFQDN { get; set; }

        /// <summary>
        /// Has no effect on LDAPEnabled, which looks only at LDAPFQDN.
        /// </summary>
        [DataMember]
        [ModelBinder.SupportsModelBinding]
        [IgnorePanelChange]
        public string LDAPForestFQDN { get; set; }


        /// <summary>
        /// Validated to between 1 and 120, defaulting to 10.
        /// </summary>
        [DefaultValue(10)]
        [DataMember]
        [ModelBinder.SupportsModelBinding]
        [Range(1, 120, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
        [IgnorePanelChange]
        public int LDAPPollingTime { get; set; }

        /// <summary>
        /// Validated to between 4 and 9, defaulting to 5.
        /// </summary>
        [DefaultValue(5)]
        [DataMember]
        [ModelBinder.SupportsModelBinding]
        [Range(4, 9, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
        [IgnorePanelChange]
        public int LDAPAutoGeneratedPinSize { get; set; }


        /// <summary>
        /// PlaceHolder receives a literal sample path where the other fields pass a resource key
        /// name.
        /// </summary>
        [DataMember]
        [ModelBinder.SupportsModelBinding]
        [PlaceHolder(typeof(InputInfo), "OU=My, OU=Custom, OU=Path")]
        [IgnorePanelChange]
        public string LDAPGroupRootOU { get; set; }

        /// <summary>
        /// Serialized but not model-bound, and null until assigned.
        /// </summary>
        [DataMember]
        [IgnorePanelChange]
        public DateTime? LastLDAPSync { get; set; }

        /// <summary>
        /// Computed rather than stored: true whenever LDAPFQDN is neither null nor empty, so
        /// clearing that field switches this off.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        [IgnorePanelChange]
        public bool LDAPEnabled { get { return !string.IsNullOrEmpty(LDAPFQDN); } }

        /// <summary>
        /// This key and the four below are excluded from both data-contract and JSON serialization,
        /// so they are never sent out with the serialized model.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        public byte[] AKey { get; set; }

        /// <summary>
        /// The second constructor fills this with the generated VAPID public key and VPKey with the
        /// matching private key. The parameterless constructor leaves both null. Neither carries
        /// IgnorePanelChange.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        public string VKey { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        public string VPKey { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        public byte[] MCKey { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        public string AUKey { get; set; }
        #endregion


        #region Other
        /// <summary>
        /// Plain string with no length or format validation.
        /// </summary>
        [DataMember]
        [ModelBinder.SupportsModelBinding]
        [IgnorePanelChange]
        public string WebAddress { get; set; }

        [DataMember]
        [ModelBinder.SupportsModelBinding]
        [IgnorePanelChange]
        public string StidAccessToken { get; set; }

        /// <summary>
        /// The server's own id, made once at the first-run setup.
        /// </summary>
        [DataMember]
        [IgnorePanelChange]
        public string UniqueServerId { get; set; }

        /// <summary>
        /// This flag and the three below start false in both constructors.
        /// </summary>
        [DataMember]
        [ModelBinder.SupportsModelBinding]
        [IgnorePanelChange]
        public bool AllowKabaEvo { get; set; }

        [DataMember]
        [ModelBinder.SupportsModelBinding]
        [IgnorePanelChange]
        public bool CredentialNameRequired { get; set; }

        [DataMember]
        [ModelBinder.SupportsModelBinding]
        [IgnorePanelChange]
        public bool ShowUserAudit { get; set; }

        [DataMember]
        [ModelBinder.SupportsModelBinding]
        [IgnorePanelChange]
        public bool PreventRemoteUnlock { get; set; }

        /// <summary>
        /// Non-nullable, so it is 0 until assigned. It is tracked for panel changes.
        /// </summary>
        [DataMember]
        [ModelBinder.SupportsModelBinding]
        public int DefaultDashboardId { get; set; }
        #endregion


        #region navigators
        /// <summary>
        /// Bindable(false) keeps this navigation from binding, and it is null until loaded or
        /// assigned.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        [Bindable(false)]
        [IgnorePanelChange]
        public EmailConfiguration EmailConfiguration { get; set; }

        /// <summary>
        /// These navigation collections are outside both serializers and panel tracking. The
        /// constructors pre-create some of them, as noted there.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        [IgnorePanelChange]
        public ICollection<User> Users { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        [IgnorePanelChange]
        public ICollection<Administrator> Administrators { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        [IgnorePanelChange]
        public ICollection<Site> Sites { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        [IgnorePanelChange]
        public ICollection<UserDescriptionField> UserDescriptionFields { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        [IgnorePanelChange]
        public ICollection<Reader> Readers { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        [IgnorePanelChange]
        public ICollection<SecurityLevel> SecurityLevels { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        [IgnorePanelChange]
        public ICollection<Card> Cards { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        [IgnorePanelChange]
        public ICollection<Partition> Partitions { get; set; }

        /// <summary>
        /// Unlike the license-expiry flags, these three DefaultValue(true) flags are also set to
        /// true in both constructors.
        /// </summary>
        [DataMember]
        [DefaultValue(true)]
        [ModelBinder.SupportsModelBinding]
        [IgnorePanelChange]
        public bool AllowLDAPAuthentication { get; set; }

        [DataMember]
        [DefaultValue(true)]
        [ModelBinder.SupportsModelBinding]
        [IgnorePanelChange]
        public bool AllowLDAPGroupSync { get; set; }

        [DataMember]
        [DefaultValue(true)]
        [ModelBinder.SupportsModelBinding]
        [IgnorePanelChange]
        public bool AllowLDAPCustomFieldSync { get; set; }

        /// <summary>
        /// Pre-created as an empty list by both constructors. LDAPDomainConfigurations and
        /// EmailTemplates below are not, so they stay null until loaded.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        [IgnorePanelChange]
        public ICollection<LDAPCredentialConfigurationItem> LDAPCredentialConfigurationItems { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        [IgnorePanelChange]
        public ICollection<LDAPDomainConfiguration> LDAPDomainConfigurations { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        [IgnorePanelChange]
        public ICollection<EmailTemplate> EmailTemplates { get; set; }
        #endregion

        /// <summary>
        /// DefaultValue attributes do not assign anything by themselves, so the defaults are set
        /// here; NotifyDealerOfLicenseExpiry, NotifySystemAdminOfLicenseExpiry,
        /// ShowDatabaseSizeBanner and NotifySystemAdminOfDatabaseSize carry DefaultValue(true) yet
        /// start false.
        /// </summary>
        public Customer()
        {
            // Collections start empty so callers can add to them without a null check;
            // SecurityLevels, Cards and Partitions are not initialised and stay null until loaded.
            Sites = new List<Site>();
            Users = new List<User>();
            UserDescriptionFields = new List<UserDescriptionField>();
            Readers = new List<Reader>();
            Administrators = new List<Administrator>();
            // Matches the Required bool below and the true start used by the second constructor.
            SecureManualPin = true;
            // 10 lies inside the 1 to 120 range declared on LDAPPollingTime.
            LDAPPollingTime = 10;
            LDAPCredentialConfigurationItems = new List<LDAPCredentialConfigurationItem>();
            AllowLDAPAuthentication = true;
            AllowLDAPCustomFieldSync = true;
            AllowLDAPGroupSync = true;
            // 5 lies inside the 4 to 9 range, so a default instance passes validation for this
            // field.
            LDAPAutoGeneratedPinSize = 5;
            // Each new instance gets a fresh 16-byte value taken from a new GUID.
            AKey = Guid.NewGuid().ToByteArray();

            // 80 sits inside the 1 to 99 range declared on DatabaseNotifyPercent.
            DatabaseNotifyPercent = 80;
            // 24 * 7 = 168 hours, within the declared 1 to 336 range.
            DatabaseNotifyFrequency = 24 * 7;
            // Only this database-size flag is turned on here. NotifySystemAdminOfDatabaseSize and
            // ShowDatabaseSizeBanner keep false.
            NotifyDealerOfDatabaseSize = true;
        }

        /// <summary>
        /// Sets OriginalLicenseStartDate to the current UTC time and generates a VAPID key pair,
        /// neither of which the parameterless constructor does; the database-notify percent and
        /// frequency get the same defaults as in that constructor.
        /// </summary>
        public Customer(string name, string description, byte[] fKey, byte[] dKey, byte[] lKey)
        {
            // The three keys are stored as given, without a copy or null check, so the caller's
            // arrays become this instance's keys.
            Name = name;
            Description = description;
            FKey = fKey;
            DKey = dKey;
            LKey = lKey;
            // UTC is used, not local time, so the stored start date does not depend on the
            // server's time zone.
            OriginalLicenseStartDate = DateTime.UtcNow;
            SecureManualPin = true;

            Sites = new List<Site>();
            Users = new List<User>();
            UserDescriptionFields = new List<UserDescriptionField>();
            Readers = new List<Reader>();
            Administrators = new List<Administrator>();
            // From here to DatabaseNotifyFrequency, the defaults repeat the parameterless
            // constructor, so a change to one set must be mirrored in the other.
            LDAPPollingTime = 10;
            LDAPCredentialConfigurationItems = new List<LDAPCredentialConfigurationItem>();
            AllowLDAPAuthentication = true;
            AllowLDAPCustomFieldSync = true;
            AllowLDAPGroupSync = true;
            LDAPAutoGeneratedPinSize = 5;
            AKey = Guid.NewGuid().ToByteArray();
            DatabaseNotifyPercent = 80;
            DatabaseNotifyFrequency = 24 * 7;
            // WebPush generates a new VAPID key pair on every call, so each customer built with
            // this constructor gets its own push keys.
            var vapit = VapidHelper.GenerateVapidKeys();
            // Public and private halves come from the same generated pair and must be stored
            // together. Replacing only one breaks the pairing.
            VKey = vapit.PublicKey;
            VPKey = vapit.PrivateKey;
        }
    }
}
