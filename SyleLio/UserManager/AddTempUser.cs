/*
 * Holds the input for creating a temporary access-control user and checks it. Each property
 * carries data-annotation attributes for display text and validation. Validate reads those
 * attributes back by reflection and runs every one against the current values. It then adds two
 * rules that span fields: the partition list must not be empty, and the expiry must not fall
 * before the start. All failures are collected into one list rather than stopping at the first.
 */
using CommonValidators;
using ProtectorNet.Lang;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using ProtectorNet.CommonActors;


namespace ProtectorNet.UserManager
{
    public record AddTempUser
    {

        /// <summary>
        /// Property initializers run before this body, so these assignments replace the
        /// initializer's lists with fresh ones. Getter-only collections can only be assigned here.
        /// MobileCredentials is not reassigned and keeps its initializer instance.
        /// </summary>
        public AddTempUser()
        {

            this.CustomFields = new List<CustomFieldViewModel>();
            this.Cards = new List<AddCardViewModel>();
            this.AccessGroups = new List<int>();
            UserSource = ObjectSource.Local;
        }

        [Description("Unique id of the record used for user imports")]
        public string RecordId { get; set; }

        /// <summary>
        /// Required and StringLength together demand 1 to 60 characters. The MayNotContain list
        /// rejects names holding any of the listed punctuation. Error text is looked up by key in
        /// the Validation resources.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [StringLength(60, MinimumLength = 1, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '(', ')', '@', '!', '<', '>', '+', '=', '\\', '/', ':', ';', '\"', '~', ',' })]
        [FieldDescription(typeof(InputInfo), "User_FirstName_Description")]
        [PlaceHolder(typeof(InputInfo), "User_FirstName_PlaceHolder")]
        [Display(Name = "User_FirstName_Label", ResourceType = typeof(InputInfo))]
        public string FirstName { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [StringLength(60, MinimumLength = 1, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '(', ')', '@', '!', '<', '>', '+', '=', '\\', '/', ':', ';', '\"', '~', ',' })]
        [FieldDescription(typeof(InputInfo), "User_LastName_Description")]
        [PlaceHolder(typeof(InputInfo), "User_LastName_PlaceHolder")]
        [Display(Name = "User_LastName_Label", ResourceType = typeof(InputInfo))]
        public string LastName { get; set; }

        /// <summary>
        /// Email is optional, because both StringLength and EmailAddress accept null. A non-null
        /// value must fit 60 characters and pass the format check.
        /// </summary>
        [StringLength(60, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [EmailAddress]
        public string Email { get; set; }

        /// <summary>
        /// Both dates are nullable, and DisplayFormat only shapes how they are shown. Their
        /// ordering is checked by hand in Validate, and only when both are set.
        /// </summary>
        [DisplayFormat(DataFormatString = "{0:yyyy-MM-dd}", ApplyFormatInEditMode = true)]
        [FieldDescription(typeof(InputInfo), "User_StartedOn_Description")]
        [PlaceHolder(typeof(InputInfo), "User_StartedOn_PlaceHolder")]
        [Display(Name = "User_StartedOn_Label", ResourceType = typeof(InputInfo))]
        public DateTime? StartedOn { get; set; } = null;

        [DisplayFormat(DataFormatString = "{0:yyyy-MM-dd}", ApplyFormatInEditMode = true)]
        [FieldDescription(typeof(InputInfo), "User_ExpiresOn_Description")]
        [PlaceHolder(typeof(InputInfo), "User_ExpiresOn_PlaceHolder")]
        [Display(Name = "User_ExpiresOn_Label", ResourceType = typeof(InputInfo))]
        public DateTime? ExpiresOn { get; set; } = null;

        /// <summary>
        /// These privilege flags default to false and carry no validation attributes, so Validate
        /// passes over them.
        /// </summary>
        [DisplayName("Has Master Privilege")]
        [FieldDescription(typeof(InputInfo), "User_IsMaster_Description")]
        [PlaceHolder(typeof(InputInfo), "User_IsMaster_PlaceHolder")]
        [Display(Name = "User_IsMaster_Label", ResourceType = typeof(InputInfo))]
        public bool IsMaster { get; set; } = false;

        [DisplayName("Has Supervisor Privilege")]
        [FieldDescription(typeof(InputInfo), "User_IsSupervisor_Description")]
        [PlaceHolder(typeof(InputInfo), "User_IsSupervisor_PlaceHolder")]
        [Display(Name = "User_IsSupervisor_Label", ResourceType = typeof(InputInfo))]
        public bool IsSupervisor { get; set; } = false;

        [DisplayName("Has Security Privilege")]
        [FieldDescription(typeof(InputInfo), "User_IsSecurity_Description")]
        [PlaceHolder(typeof(InputInfo), "User_IsSecurity_PlaceHolder")]
        [Display(Name = "User_IsSecurity_Label", ResourceType = typeof(InputInfo))]
        public bool IsSecurity { get; set; } = false;

        [DisplayName("Enable First Credential In")]
        [FieldDescription(typeof(InputInfo), "User_FirstCardInEnabled_Description")]
        [PlaceHolder(typeof(InputInfo), "User_FirstCardInEnabled_PlaceHolder")]
        [Display(Name = "User_FirstCardInEnabled_Label", ResourceType = typeof(InputInfo))]
        public bool FirstCardInEnabled { get; set; } = false;

        [DisplayName("Enable Handicap Opener")]
        [FieldDescription(typeof(InputInfo), "User_HandicapOpener_Description")]
        [PlaceHolder(typeof(InputInfo), "User_HandicapOpener_PlaceHolder")]
        [Display(Name = "User_HandicapOpener_Label", ResourceType = typeof(InputInfo))]
        public bool HandicapOpener { get; set; } = false;



        [DisplayName("Can Triple Swipe")]
        [FieldDescription(typeof(InputInfo), "User_CanTripleSwipe_Description")]
        [PlaceHolder(typeof(InputInfo), "User_CanTripleSwipe_PlaceHolder")]
        [Display(Name = "User_CanTripleSwipe_Label", ResourceType = typeof(InputInfo))]
        public bool CanTripleSwipe { get; set; } = false;

        /// <summary>
        /// DefaultValue is metadata only; the real starting value comes from the initializer.
        /// </summary>
        [DefaultValue(false)]
        [FieldDescription(typeof(InputInfo), "User_CanDisengageEmergencyAlarm_Description")]
        [PlaceHolder(typeof(InputInfo), "User_CanDisengageEmergencyAlarm_PlaceHolder")]
        [Display(Name = "User_CanDisengageEmergencyAlarm_Label", ResourceType = typeof(InputInfo))]
        public bool CanDisengageEmergencyAlarm { get; set; } = false;




        /// <summary>
        /// SecurityLevelId is a non-nullable int, so it always holds a value and Required passes
        /// for it even when it is 0.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DisplayName("Security Level")]
        [FieldDescription(typeof(InputInfo), "User_SecurityLevelId_Description")]
        [PlaceHolder(typeof(InputInfo), "User_SecurityLevelId_PlaceHolder")]
        [Display(Name = "User_SecurityLevelId_Label", ResourceType = typeof(InputInfo))]
        public int SecurityLevelId { get; set; }

        /// <summary>
        /// Partitions has no initializer and starts as null. Required catches null, but an empty
        /// list passes it, which is why Validate checks the count separately.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [Description("Associated partitions")]
        public List<int> Partitions { get; set; }

        /// <summary>
        /// The image strings have no validation attributes, so their content and size are never
        /// checked here.
        /// </summary>
        [Description("Card holder image base64 string")]
        public string CardHolderImage { get; set; }

        [Description("Primary accessory image base64 string")]
        public string AccessoryImage1 { get; set; }

        [Description("Secondary accessory image base64 string")]
        public string AccessoryImage2 { get; set; }

        [Description("Source of the user. In most cases this should be Local or not set")]
        public ObjectSource UserSource { get; set; } = ObjectSource.Local;

        [Description("Secondary Id that can be used by third party systems to associate users")]
        public string AlternateId1 { get; set; }

        [Description("Secondary Id that can be used by third party systems to associate users")]
        public string AlternateId2 { get; set; }

        public string Notes { get; set; }

        /// <summary>
        /// CustomFields, Cards and MobileCredentials can be filled but not replaced. Validate only
        /// looks at this record's own properties, so annotations on the list items are not run.
        /// </summary>
        [Description("Associated custom fields and values")]

        public List<CustomFieldViewModel> CustomFields { get; } = new List<CustomFieldViewModel>();

        [Description("Associated user credentials")]
        public List<AddCardViewModel> Cards { get; } = new List<AddCardViewModel>();

        [Description("associated user mobile credentials")]
        public List<AddMobileCredentialViewModel> MobileCredentials { get; } = new List<AddMobileCredentialViewModel>();

        /// <summary>
        /// Required only fails on null, and this list can never be null. An empty access-group list
        /// therefore passes validation.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [Description("Associated access groups")]
        public List<int> AccessGroups { get; } = new List<int>();

        /// <summary>
        /// Returns every failure found; an empty result means the record passed.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {

            List<ValidationResult> results = new List<ValidationResult>();

            // GetType reflects on the runtime type, so properties added by a derived record are
            // checked as well. Properties without any ValidationAttribute are skipped.
            foreach (var prop
               in this.GetType().GetProperties().Where(e => e.GetCustomAttributes<ValidationAttribute>().Count() > 0))
            {
                var attrs = prop.GetCustomAttributes<ValidationAttribute>();
                var propContext = new ValidationContext(this, validationContext, validationContext.Items) { MemberName = prop.Name };

                foreach (var attr in attrs)
                {
                    // GetValidationResult returns null on success, so only failures reach the
                    // branch below.
                    var result = attr.GetValidationResult(prop.GetValue(this), propContext);

                    if (result != null)
                    {
                        // The property name is prefixed with a separator. For example, a failure
                        // on LastName gets a message that starts with "LastName: " followed
                        // by the attribute's text.
                        result.ErrorMessage = prop.Name + ": " + result.ErrorMessage;
                        results.Add(result);
                    }
                }

            }

            // This covers both null and empty lists. A null list therefore yields two errors: one
            // from Required and this one.
            if (this.Partitions == null || this.Partitions.Count == 0)
                results.Add(new ValidationResult(Validation.UserRequiresPartitions));

            // The check is skipped when either date is missing. Equal values pass, and the
            // comparison uses full ticks, so a start later in the day than the expiry fails. That
            // failure is tied to the ExpiresOn member.
            if (this.StartedOn.HasValue && this.ExpiresOn.HasValue)
                if (this.StartedOn.Value > this.ExpiresOn.Value)
                    results.Add(new ValidationResult(Validation.ExpiryPastStartDate, new[] { "ExpiresOn" }));

            return results;
        }
    }
}
