/*
 * Carries user, credential, image and template data between the users endpoints and their callers,
 * with validation only on a few write-side types. AddUser checks itself by reflecting over its own
 * validation attributes and prefixing each message with the property name. It then adds a
 * partition check and a date-order check. ImportUsers runs that check for every record and tags
 * member names with the record's RecordId. AddWLBLECardRequest repeats the same reflection loop
 * for its two numeric fields, and several collections are get-only, so callers can add to them but
 * never replace them.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.WebAPI.Common.DTOs;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using Validation = ProtectorNet.Lang.Validation;

namespace ProtectorNet.WebAPI.Controllers.UsersService
{
	/// <summary>
	/// Adds no members; paging and filtering come entirely from the generic base, with
	/// UserReaderPanelAction as its item type.
	/// </summary>
	public class QueryUserPanelActions : GenericPagedRequest<UserReaderPanelAction>
    {
	}
	/// <summary>
	/// Extra filters on top of the paged base; all are optional, with null strings and a null
	/// PartitionId when not sent and both flags false unless set.
	/// </summary>
	public class QueryUsers : GenericPagedRequest<User>
    {
        public int? PartitionId { get; set; }
        public string CardNumber { get; set; }
        public string CustomField { get; set; }
        public string CustomValue { get; set; }
        public bool IncludeCustomFields { get; set; }
        public bool WithMobileCred { get; set; }
        public string AccessPrivilegeGroups { get; set; }
        /// <summary>
        /// Raw filter strings passed through as sent; this class does not parse them.
        /// </summary>
        public string[] AdvFilter { get; set; }
    }

    /// <summary>
    /// Read-side user shape with no validation attributes, so nothing here enforces the name length
    /// or date order that AddUser checks.
    /// </summary>
    public class UserInfo
    {
		public int Id { get; set; }

		public string FirstName { get; set; }

		public string LastName { get; set; }

		public DateTime? StartedOn { get; set; }

		public DateTime? ExpiresOn { get; set; }

		public bool IsMaster { get; set; }

		public bool IsSupervisor { get; set; }

		public bool IsSecurity { get; set; }

		public bool FirstCardInEnabled { get; set; }

		public bool HandicapOpener { get; set; }

		public bool CanTripleSwipe { get; set; }

		public bool CanDisengageEmergencyAlarm { get; set; }

		public bool CanPreventRemoteUnlock { get; set; }

        public int SecurityLevelId { get; set; }

		public ObjectSource UserSource { get; set; }

		public IEnumerable<CustomFieldInfo> CustomFields { get; set; }

		public bool IsTemporary { get; set; }
		public bool Disabled { get; set; }
	}
	public class CustomFieldInfo
    {
        public string Name { get; set; } 
        public string Value { get; set; }
	}

	public class QueryCredentials : GenericPagedRequest<CredentialInfo>
    {
    }
    /// <summary>
    /// Credential shape returned to callers; its Description attributes only document fields and
    /// add no validation.
    /// </summary>
    public class CredentialInfo
    {
        [Description("Credential Name")]
        public string Name { get; set; }
        [Description("Type of credential")]
        public CredentialType Type { get; set; }
        [Description("Visitor Pass")]
        public bool VisitorPass { get; set; }
        [Description("Visitor Pass Max Duration")]
        public float? VisitorPassMaxDuration { get; set; }
        /// <summary>
        /// Unsigned 32-bit, so a card number runs from 0 up to 4294967295 and can never be
        /// negative.
        /// </summary>
        [Description("Credential Card Number")]
        public UInt32 CardNumber { get; set; }
        [Description("Credential Pin Number")]
        public int PinNumber { get; set; }
        [Description("Credential Site Code")]
        public int SiteCode { get; set; }
        [Description("Is this credential disabled")]
        public bool Disabled { get; set; }
        [Description("Unique Credential Id")]
        public int Id { get; set; }
        public bool Enrolled { get; set; }
        public bool PushSubscribed { get; set; }
        public string PushToken { get; set; }
        public int CardType { get; set; }
        public ObjectSource CardSource { get; set; }
        [Description("Credential Action for Assa Abloy Lockset")]
        public int CredentialAction { get; set; }
        public string TorneTraCredential { get; set; }
        public string KabaCredentialId { get; set; }
        public DateTime? LastAccessGranted { get; set; }
        public DateTime? LastCardSwiped { get; set; }
        public List<Db.SupremaCredential> SupremaCredentials { get; set; }
        /// <summary>
        /// Base 10 value carried by the QR code for a QR credential. Null for every other credential type.
        /// </summary>
        [Description("Base 10 value carried by the QR code for a QR credential. Null for every other credential type.")]
        public string QRPayload { get; set; }
    }

    /// <summary>
    /// The image arrives as a base64 string; OverwriteExisting is false when the request omits it.
    /// </summary>
    public class AddUserImage
    {
        [Description("Image base64 string")]
        public string ImageData { get; set; }
        [Description("Overwrite existing image toggle")]
        public bool OverwriteExisting { get; set; }
    }

    /// <summary>
    /// The three image fields hold base64 strings and match the image fields of AddUser.
    /// </summary>
    public class AddUserWithImageResponse
    {
        public int Id { get; set; }
        public string CardHolderImage { get; set; }
        public string AccessoryImage1 { get; set; }
        public string AccessoryImage2 { get; set; }
    }

    public class AddUserImageResponse
    {
        public ResponseStatus ResponseStatus { get; set; }
        [Description("Image base64 string")]
        public string ImageAdded { get; set; }
    }
    public class RemoveUserImageResponse
    {
        public ResponseStatus ResponseStatus { get; set; }
        [Description("Image base64 string")]
        public string ImageRemoved { get; set; }
    }

    /// <summary>
    /// Batch of AddUser records whose validation reports every record's failures together, keyed by
    /// record id where one is given.
    /// </summary>
    public class ImportUsers : IValidatableObject
    {
        /// <summary>
        /// Duplicate is 0, so a request that omits ConflictStrategy gets Duplicate as the default
        /// enum value.
        /// </summary>
        public enum UserConflictStrategy
        {
            Duplicate = 0,
            Name = 1
        }
        [Description("User records to import")]
        public List<AddUser> UserRecords { get; } = new List<AddUser>();
        public ImportUsers()
        {
            UserRecords = new List<AddUser> { };
        }
        public UserConflictStrategy ConflictStrategy { get; set; }
        public bool TakeLastUserInfo { get; set; }

        /// <summary>
        /// Validates each record in turn and collects only failures; an empty UserRecords yields an
        /// empty result set, which counts as valid.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            List<ValidationResult> results = new List<ValidationResult> { };
            foreach (AddUser record in UserRecords)
            {
                // Passes this import's own context to each record; AddUser.Validate builds a
                // per-property context from it for its attribute checks.
                var recordResults = record.Validate(validationContext);
                // AddUser.Validate never adds ValidationResult.Success, which is null, so this
                // filter only drops null entries. Member names get the RecordId prefix when one is
                // set: record r7 failing its date check yields r7::ExpiresOn. A result with no
                // member names, such as the missing-partitions message, stays unprefixed.
                foreach (var result in recordResults.Where(a => a != ValidationResult.Success))
                    results.Add(new ValidationResult(result.ErrorMessage, result.MemberNames.Select(a=> record.RecordId!=null ? record.RecordId + "::" + a : a)));
            }
            return results;
        }
    }
    /// <summary>
    /// Successfull and Failed are get-only and start empty; Failed maps a key string to a single
    /// ValidationResult, so each key can hold only one failure.
    /// </summary>
    public class ImportUsersResponse
    {
        [Description("Records successfully imported")]
        public List<string> Successfull { get; } = new List<string>();
        [Description("Records that failed import")]
        public Dictionary<string, ValidationResult> Failed { get; } = new Dictionary<string, ValidationResult>();
        public ImportUsersResponse()
        {
            Successfull = new List<string> { };
            Failed = new Dictionary<string, ValidationResult> { };
        }
        public ResponseStatus ResponseStatus { get; set; }
    }
    /// <summary>
    /// User creation request that validates itself: attribute checks found by reflection, then
    /// partition and date-order rules.
    /// </summary>
    public class AddUser : IValidatableObject
    {
        [Description("Associated tags to the user")]
        public List<int> Tags { get; set; } = new List<int>();
        [Description("Associated custom fields and values")]
        public List<CustomFieldViewModel> CustomFields { get; } = new List<CustomFieldViewModel>();
        [Description("Associated user credentials")]
        public List<AddCardViewModel> Cards { get; set; } = new List<AddCardViewModel>();
        [Description("associated user mobile credentials")]
        public List<AddMobileCredentialViewModel> MobileCredentials { get; } = new List<AddMobileCredentialViewModel>();
        /// <summary>
        /// Required on a list rejects only null; an empty list passes, because RequiredAttribute
        /// treats only null and empty or whitespace strings as missing.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [Description("Associated access groups")]
        public List<int> AccessGroups { get; set; } = new List<int>();
        [Description("Associated user credentials")]
        public List<AddBiometricViewModel> BiometricTemplates { get; } = new List<AddBiometricViewModel>();
        /// <summary>
        /// Property initializers run before this body, so each list assigned here is built twice
        /// with the same empty result. MobileCredentials and Tags keep their initializer values,
        /// and UserSource starts as Local.
        /// </summary>
        public AddUser()
        {
            CustomFields = new List<CustomFieldViewModel> { };
            Cards = new List<AddCardViewModel> { };
            BiometricTemplates = new List<AddBiometricViewModel> { };
            AccessGroups = new List<int> { };
            UserSource = ObjectSource.Local;
        }
        [Description("Unique id of the record used for user imports")]
        public string RecordId { get; set; }
        /// <summary>
        /// Required rejects null, empty and whitespace-only names; StringLength limits length to 1
        /// to 60 characters and the custom attribute rejects the listed punctuation. A 61-character
        /// name yields one StringLength message prefixed with FirstName.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [StringLength(maximumLength: 60, MinimumLength = 1, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [CommonValidators.MayNotContainValidatorAttribute('?', '#', '$', '%', '^', '&', '*', '(', ')', '@', '!', '<', '>', '+', '=', '\\', '/', ':', ';', '\"', '~', ',')]
        [FieldDescription(typeof(Lang.InputInfo), "User_FirstName_Description")]
        [PlaceHolder(typeof(Lang.InputInfo), "User_FirstName_PlaceHolder")]
        [Display(Name = "User_FirstName_Label", ResourceType = typeof(Lang.InputInfo))]
        public string FirstName { get; set; }

        /// <summary>
        /// Same three checks as FirstName, applied to LastName.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [StringLength(maximumLength: 60, MinimumLength = 1, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [CommonValidators.MayNotContainValidatorAttribute('?', '#', '$', '%', '^', '&', '*', '(', ')', '@', '!', '<', '>', '+', '=', '\\', '/', ':', ';', '\"', '~', ',')]
        [FieldDescription(typeof(Lang.InputInfo), "User_LastName_Description")]
        [PlaceHolder(typeof(Lang.InputInfo), "User_LastName_PlaceHolder")]
        [Display(Name = "User_LastName_Label", ResourceType = typeof(Lang.InputInfo))]
        public string LastName { get; set; }

        /// <summary>
        /// Optional: StringLength and EmailAddress both accept null, so only a supplied address is
        /// checked for its 60-character limit and format.
        /// </summary>
        [StringLength(60, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [EmailAddress]
        public string Email { get; set; }

        /// <summary>
        /// Date-only display format that affects rendering, not validation; order against ExpiresOn
        /// is checked in Validate.
        /// </summary>
        [DisplayFormat(DataFormatString = "{0:yyyy-MM-dd}", ApplyFormatInEditMode = true)]
        [FieldDescription(typeof(Lang.InputInfo), "User_StartedOn_Description")]
        [PlaceHolder(typeof(Lang.InputInfo), "User_StartedOn_PlaceHolder")]
        [Display(Name = "User_StartedOn_Label", ResourceType = typeof(Lang.InputInfo))]
        public DateTime? StartedOn { get; set; }

        [DisplayFormat(DataFormatString = "{0:yyyy-MM-dd}", ApplyFormatInEditMode = true)]
        [FieldDescription(typeof(Lang.InputInfo), "User_ExpiresOn_Description")]
        [PlaceHolder(typeof(Lang.InputInfo), "User_ExpiresOn_PlaceHolder")]
        [Display(Name = "User_ExpiresOn_Label", ResourceType = typeof(Lang.InputInfo))]
        public DateTime? ExpiresOn { get; set; }

		[DisplayName("Has Master Privilege")]
        [FieldDescription(typeof(Lang.InputInfo), "User_IsMaster_Description")]
        [PlaceHolder(typeof(Lang.InputInfo), "User_IsMaster_PlaceHolder")]
        [Display(Name = "User_IsMaster_Label", ResourceType = typeof(Lang.InputInfo))]
        public bool IsMaster { get; set; }

		[DisplayName("Has Supervisor Privilege")]
        [FieldDescription(typeof(Lang.InputInfo), "User_IsSupervisor_Description")]
        [PlaceHolder(typeof(Lang.InputInfo), "User_IsSupervisor_PlaceHolder")]
        [Display(Name = "User_IsSupervisor_Label", ResourceType = typeof(Lang.InputInfo))]
        public bool IsSupervisor { get; set; }

		[DisplayName("Has Security Privilege")]
        [FieldDescription(typeof(Lang.InputInfo), "User_IsSecurity_Description")]
        [PlaceHolder(typeof(Lang.InputInfo), "User_IsSecurity_PlaceHolder")]
        [Display(Name = "User_IsSecurity_Label", ResourceType = typeof(Lang.InputInfo))]
        public bool IsSecurity { get; set; }

		[DisplayName("Enable First Credential In")]
        [FieldDescription(typeof(Lang.InputInfo), "User_FirstCardInEnabled_Description")]
        [PlaceHolder(typeof(Lang.InputInfo), "User_FirstCardInEnabled_PlaceHolder")]
        [Display(Name = "User_FirstCardInEnabled_Label", ResourceType = typeof(Lang.InputInfo))]
        public bool FirstCardInEnabled { get; set; }

        [DisplayName("Enable Handicap Opener")]
        [FieldDescription(typeof(Lang.InputInfo), "User_HandicapOpener_Description")]
        [PlaceHolder(typeof(Lang.InputInfo), "User_HandicapOpener_PlaceHolder")]
        [Display(Name = "User_HandicapOpener_Label", ResourceType = typeof(Lang.InputInfo))]
        public bool HandicapOpener { get; set; }

		/// <summary>
		/// DefaultValue is metadata only; the runtime default of false comes from bool itself.
		/// </summary>
		[DefaultValue(false)]
		[DisplayName("Privacy Override")]
		[FieldDescription(typeof(Lang.InputInfo), "User_PrivacyOverride_Description")]
		[PlaceHolder(typeof(Lang.InputInfo), "User_PrivacyOverride_PlaceHolder")]
		[Display(Name = "User_PrivacyOverride_Label", ResourceType = typeof(Lang.InputInfo))]
		public bool PrivacyOverride { get; set; }

		[DefaultValue(false)]
		[DisplayName("Allow Background BLE Credentials")]
		[FieldDescription(typeof(Lang.InputInfo), "User_AllowBackgroundBLE_Description")]
		[PlaceHolder(typeof(Lang.InputInfo), "User_AllowBackgroundBLE_PlaceHolder")]
		[Display(Name = "User_AllowBackgroundBLE_Label", ResourceType = typeof(Lang.InputInfo))]
		public bool AllowBackgroundBLE { get; set; }

		[DisplayName("Can Triple Swipe")]
        [FieldDescription(typeof(Lang.InputInfo), "User_CanTripleSwipe_Description")]
        [PlaceHolder(typeof(Lang.InputInfo), "User_CanTripleSwipe_PlaceHolder")]
        [Display(Name = "User_CanTripleSwipe_Label", ResourceType = typeof(Lang.InputInfo))]
        public bool CanTripleSwipe { get; set; }

		[DefaultValue(false)]
        [FieldDescription(typeof(Lang.InputInfo), "User_CanDisengageEmergencyAlarm_Description")]
        [PlaceHolder(typeof(Lang.InputInfo), "User_CanDisengageEmergencyAlarm_PlaceHolder")]
        [Display(Name = "User_CanDisengageEmergencyAlarm_Label", ResourceType = typeof(Lang.InputInfo))]
        public bool CanDisengageEmergencyAlarm { get; set; }

		/// <summary>
		/// Required on a non-nullable int can never fail because the value is never null; an
		/// omitted SecurityLevelId arrives as 0.
		/// </summary>
		[Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
		[DisplayName("Security Level")]
        [FieldDescription(typeof(Lang.InputInfo), "User_SecurityLevelId_Description")]
        [PlaceHolder(typeof(Lang.InputInfo), "User_SecurityLevelId_PlaceHolder")]
        [Display(Name = "User_SecurityLevelId_Label", ResourceType = typeof(Lang.InputInfo))]
        public int SecurityLevelId { get; set; }

		public int? BiometricIntegrationId { get; set; }

		public SupremaCredentialType? BiometricType { get; set; }

        /// <summary>
        /// No initializer, so this is null when a request omits it; Required then fails and
        /// Validate also adds UserRequiresPartitions, giving two results for one missing field.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [Description("Associated partitions")]
        public List<int> Partitions { get; set; }

        [Description("Card holder image base64 string")]
        public string CardHolderImage { get; set; }
        [Description("Primary accessory image base64 string")]
        public string AccessoryImage1 { get; set; }
        [Description("Secondary accessory image base64 string")]
        public string AccessoryImage2 { get; set; }
        /// <summary>
        /// The constructor sets this to Local, so an omitted value stays Local.
        /// </summary>
        [Description("Source of the user. In most cases this should be Local or not set")]
        public ProtectorNet.CommonActors.ObjectSource UserSource { get; set; }
		[Description("Secondary Id that can be used by third party systems to associate users")]
		public string AlternateId1 { get; set; }
		[Description("Secondary Id that can be used by third party systems to associate users")]
		public string AlternateId2 { get; set; }
        public string Notes { get; set; }

        /// <summary>
        /// Builds the full list of failures rather than stopping at the first, so one call reports
        /// every problem in the record.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            List<ValidationResult> results = new List<ValidationResult> { };
            //Get all the properties that have validation attributes
            foreach (var prop in GetType().GetProperties().Where(e => e.GetCustomAttributes<ValidationAttribute>().Count() > 0))
            {
                // GetCustomAttributes of ValidationAttribute includes subclasses, so Required,
                // StringLength, EmailAddress and the MayNotContain attribute are all found;
                // properties with none are skipped by the filter above.
                var attrStack = prop.GetCustomAttributes<ValidationAttribute>();
                foreach (ValidationAttribute attribute in attrStack)
                {
                    //attribute class will know how to validate the value
                    var memberContext = new ValidationContext(this, validationContext, validationContext.Items) { MemberName = prop.Name };
                    System.ComponentModel.DataAnnotations.ValidationResult validation = attribute.GetValidationResult(prop.GetValue(this), memberContext);
                    // GetValidationResult returns null on success, so only failures reach this
                    // branch.
                    if (validation != null)
                    {
                        //Rename the validation messages to be the name of the field instead of Error_Message
                        validation.ErrorMessage = prop.Name + validation.ErrorMessage;
                        // The property name is joined to the message with no separator, so the
                        // stored text starts with, for example, LastName followed directly by the
                        // attribute's message.
                        results.Add(validation);
                    }
                }
            }

            // Covers the empty list that Required lets through, as well as null.
            if (Partitions == null || Partitions.Count == 0)
                results.Add(new System.ComponentModel.DataAnnotations.ValidationResult(Validation.UserRequiresPartitions));
            // Checked only when both dates are set. Equal dates pass because the test is strictly
            // greater, while a start one day after expiry adds a result tagged ExpiresOn.
            if (StartedOn.HasValue && ExpiresOn.HasValue)
                if (StartedOn.Value > ExpiresOn.Value)
                    results.Add(new System.ComponentModel.DataAnnotations.ValidationResult(Validation.ExpiryPastStartDate, new string[] { "ExpiresOn" }));
            return results;
        }
    }
    /// <summary>
    /// Same fields and validation as AddCardViewModel; adds nothing of its own.
    /// </summary>
    public class RemoveCredentialRequest : AddCardViewModel
    {

    }
    /// <summary>
    /// Carries no fields; the request body holds no data.
    /// </summary>
    public class EnableCredentialRequest
    {
        
    }
    public class DisableCredentialRequest
    {

    }
    public class AddCredentialRequest : AddCardViewModel
    {
    }
    /// <summary>
    /// Card request whose Validate runs the attribute checks on SiteCode and CardNumber by
    /// reflection.
    /// </summary>
    public class AddWLBLECardRequest : IValidatableObject
    {
        /// <summary>
        /// Accepts 0 to 65535 inclusive; 70000 adds a result whose message starts with SiteCode.
        /// Required cannot fail on an int.
        /// </summary>
        [Range(0, 65535, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [Description("Credential Site Code")]
        public int SiteCode { get; set; }
        /// <summary>
        /// The bounds span the whole UInt32 value set, so any card number that binds passes this
        /// check.
        /// </summary>
        [Range(0, 4294967295, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [Description("Credential Card Number")]
        public UInt32 CardNumber { get; set; }

        /// <summary>
        /// Same reflection loop as AddUser.Validate, with no cross-field checks after it.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            List<ValidationResult> results = new List<ValidationResult> { };
            //Get all the properties that have validation attributes
            foreach (var prop in GetType().GetProperties().Where(e => e.GetCustomAttributes<ValidationAttribute>().Count() > 0))
            {
                var attrStack = prop.GetCustomAttributes<ValidationAttribute>();
                foreach (ValidationAttribute attribute in attrStack)
                {
                    //attribute class will know how to validate the value
                    System.ComponentModel.DataAnnotations.ValidationResult validation = attribute.GetValidationResult(prop.GetValue(this), new ValidationContext(this, validationContext, validationContext.Items) { MemberName = prop.Name });
                    if (validation != null)
                    {
                        //Rename the validation messages to be the name of the field instead of Error_Message
                        validation.ErrorMessage = prop.Name + validation.ErrorMessage;
                        results.Add(validation);
                    }
                }
            }
            return results;
        }
    }
    
    /// <summary>
    /// BiometricFaceTemplates is get-only and starts empty, so it is never null in a response.
    /// </summary>
    public class AddCredentialResponse
    {
        [Description("Unique id of the associated user")]
        public int UserId { get; set; }
        public ResponseStatus ResponseStatus { get; set; }

        [Description("Credential Info")]
        public CredentialInfo Credential { get; set; }
        public List<AddBiometricFaceViewModel> BiometricFaceTemplates { get; } = new List<AddBiometricFaceViewModel>();
    }
    public class AddKabaCredentialResponse
    {
        public string KabaCredentialId { get; set; }
        public string ErrorMessage { get; set; }
    }
    /// <summary>
    /// CustomId and Token are nullable reference strings and may be absent in a response.
    /// </summary>
    public class CustomCredentialRefreshResponse 
    { 
        public string? CustomId { get; set; }
        public string? Token { get; set; }
        public ResponseStatus ResponseStatus { get; set; }
    }
    public class AddBiometricCredentialResponse
    {
        public int CardId { get; set; }
        public int SiteId { get; set; }
        public string ErrorMessage { get; set; }
    }
    public class QueryUserTemplates : GenericPagedRequest<UserTemplate>
    {

    }
    /// <summary>
    /// Name is initialised with null! only to silence the nullable warning; it stays null until
    /// bound, and Required reports it when validation runs.
    /// </summary>
    public class AddUserTemplate
    {
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [Description("Name of the user template")]
        public string Name { get; set; } = null!;
        public bool Global { get; set; }
        public DateTime? StartedOn { get; set; }
        public DateTime? ExpiresOn { get; set; }
        public int SecurityLevelId { get; set; } 
        public bool IsMaster { get; set; }
        public bool IsSupervisor { get; set; }
        public bool FirstCardInEnabled { get; set; }
        public bool CanTripleSwipe { get; set; }
        public bool HandicapOpener { get; set; }
        public bool CanDisengageEmergencyAlarm { get; set; }

		/// <summary>
		/// Unlike AddUser, these lists have no initializer and no validation, so they are null when
		/// omitted.
		/// </summary>
		public List<CustomFieldViewModel> CustomFields { get; set; }
        public List<int> Partitions { get; set; }
        public List<int> AccessGroups { get; set; }
	}
    public class DeleteUserTemplate
    {
        public int Id { get; set; }
    }
    /// <summary>
    /// Inherits every template field, including Name's Required check, and adds the Id of the
    /// template to change.
    /// </summary>
    public class UpdateUserTemplate : AddUserTemplate
    {
        public int Id { get; set; }
    }
}
