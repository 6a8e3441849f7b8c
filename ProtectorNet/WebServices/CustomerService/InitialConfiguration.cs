/*
 * Defines a single settings object that a web service receives as input and checks with
 * System.ComponentModel.DataAnnotations attributes. It covers the account name and description,
 * the first user's name and login, an SMTP mail setup, optional dealer contact details, the
 * communication server address, and a language choice. Each property takes its label, placeholder
 * and description text from the InputInfo resources, and its error messages from the Validation
 * resources, so visible text lives outside the code. The class has no methods, so every rule is
 * declared in attributes and enforced by whatever validator runs over the object.
 */
using CommonValidators;
using ProtectorNet.Lang;
using ProtectorNet.CommonActors;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace ProtectorNet.WebServices.CustomerService
{
    /// <summary>
    /// Plain get/set container with no logic beyond two initialised backing fields. Field-level
    /// rules only apply once a DataAnnotations validator runs over an instance, so setting a
    /// property never rejects a value by itself.
    /// </summary>
    public class InitialConfiguration
    {
        /// <summary>
        /// Required means null, an empty string and a whitespace-only string all fail. The blocked
        /// list also contains ',' and '@', so a name like "Smith, Co" or "a@b" is rejected while
        /// '(' and ')' are allowed.
        /// </summary>
        [DataMember]
        [CommonValidators.MayNotContainValidator(new char[]
            {

                '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ','
            }
        )]
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [FieldDescription(typeof(InputInfo), "InitialConfiguration_Name_Description")]
        [PlaceHolder(typeof(InputInfo), "InitialConfiguration_Name_PlaceHolder")]
        [Display(ResourceType = typeof(InputInfo), Name = "InitialConfiguration_Name_Label")]

        public string Name { get; set; }

        /// <summary>
        /// Optional, since there is no Required. It uses the same blocked characters as Name except
        /// ',', so commas are allowed in free text, and null or empty text passes.
        /// </summary>
        [DataMember]
                
        [CommonValidators.MayNotContainValidator(new char[]
            {
                '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~'
            }
        )]
        [FieldDescription(typeof(InputInfo), "InitialConfiguration_Description_Description")]
        [PlaceHolder(typeof(InputInfo), "InitialConfiguration_Description_PlaceHolder")]
        [Display(ResourceType = typeof(InputInfo), Name = "InitialConfiguration_Description_Label")]
        public string Description { get; set; }

        /// <summary>
        /// StringLength together with Required gives 2 to 64 characters. "Al" passes and "A" fails.
        /// This list blocks '(' ')' and ':', which Name allows, but it leaves out '@' and ','.
        /// </summary>
        [DataMember]
        [StringLength(64, MinimumLength = 2, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeStringLength")]
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [CommonValidators.MayNotContainValidator(new char[]
            {
                '?', '#', '$', '%', '^', '&', '*', '(', ')', '!', '<', '>', '+', '=', '\\', '/', ':', ';', '"', '~'
            }
        )]
        [FieldDescription(typeof(InputInfo), "InitialConfiguration_FirstName_Description")]
        [PlaceHolder(typeof(InputInfo), "InitialConfiguration_FirstName_PlaceHolder")]
        [Display(ResourceType = typeof(InputInfo), Name = "InitialConfiguration_FirstName_Label")]
        public string FirstName { get; set; }

        /// <summary>
        /// Uses the same rule set as FirstName. Keep the two lists in step if one is changed, or
        /// the two name parts will accept different input.
        /// </summary>
        [DataMember]
        [StringLength(64, MinimumLength = 2, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeStringLength")]        
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [CommonValidators.MayNotContainValidator(new char[]
            {
                '?', '#', '$', '%', '^', '&', '*', '(', ')', '!', '<', '>', '+', '=', '\\', '/', ':', ';', '"', '~'
            }
        )]
        [FieldDescription(typeof(InputInfo), "InitialConfiguration_LastName_Description")]
        [PlaceHolder(typeof(InputInfo), "InitialConfiguration_LastName_PlaceHolder")]
        [Display(ResourceType = typeof(InputInfo), Name = "InitialConfiguration_LastName_Label")]
        public string LastName { get; set; }
        
        /// <summary>
        /// Must be non-blank, but no format or length check is declared. Any non-empty text such as
        /// "abc" passes here, so interpreting the zone is left to the code that reads it.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [FieldDescription(typeof(InputInfo), "InitialConfiguration_TimeZone_Description")]
        [PlaceHolder(typeof(InputInfo), "InitialConfiguration_TimeZone_PlaceHolder")]
        [Display(ResourceType = typeof(InputInfo), Name = "InitialConfiguration_TimeZone_Label")]
        public string TimeZone { get; set; }

        /// <summary>
        /// 5 to 255 characters with no character blocklist. "admin" (5 characters) passes and "adm"
        /// fails.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DataMember]
        [StringLength(255, MinimumLength = 5, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeStringLength")]
        [FieldDescription(typeof(InputInfo), "InitialConfiguration_Username_Description")]
        [PlaceHolder(typeof(InputInfo), "InitialConfiguration_Username_PlaceHolder")]
        [Display(ResourceType = typeof(InputInfo), Name = "InitialConfiguration_Username_Label")]
        public string Username { get; set; }

        /// <summary>
        /// Required catches blank input before the format check. EmailAddressAttribute only checks
        /// the shape of the text and does not contact any mail server.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DataMember]
        [EmailAddress]
        public string EmailAddress { get; set; }

        /// <summary>
        /// Compare checks that PasswordConfirmation holds exactly the same string, compared
        /// case-sensitively, and reports the mismatch on this property. Length must be 6 to 255,
        /// and only '&lt;' and '&gt;' are blocked, so most symbols are allowed.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DataMember]
        [StringLength(255, MinimumLength = 6, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeStringLength")]
        [Compare("PasswordConfirmation")]
        [FieldDescription(typeof(InputInfo), "InitialConfiguration_Password_Description")]
        [PlaceHolder(typeof(InputInfo), "InitialConfiguration_Password_PlaceHolder")]
        [Display(ResourceType = typeof(InputInfo), Name = "InitialConfiguration_Password_Label")]
        [CommonValidators.MayNotContainValidator(new char[] { '<', '>' })]

        public string Password { get; set; }

        /// <summary>
        /// Repeats Password's length and character rules so that the confirmation field shows its
        /// own errors. The equality check lives only on Password.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DataMember]
        [StringLength(255, MinimumLength = 6, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeStringLength")]
        [FieldDescription(typeof(InputInfo), "InitialConfiguration_PasswordConfirmation_Description")]
        [PlaceHolder(typeof(InputInfo), "InitialConfiguration_PasswordConfirmation_PlaceHolder")]
        [Display(ResourceType = typeof(InputInfo), Name = "InitialConfiguration_PasswordConfirmation_Label")]
        [CommonValidators.MayNotContainValidator(new char[] { '<', '>' })]
        public string PasswordConfirmation { get; set; }

        /// <summary>
        /// Optional, because StringLength and the character check both let null through. When it is
        /// present it has at most 255 characters and uses the same blocklist as Name, commas
        /// included.
        /// </summary>
        [DataMember]
        [StringLength(255, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeStringLength")]
        [CommonValidators.MayNotContainValidator(new char[]
            {
                '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ','
            }
        )]
        [FieldDescription(typeof(InputInfo), "Customer_DealerName_Description")]
        [PlaceHolder(typeof(InputInfo), "Customer_DealerName_PlaceHolder")]
        [Display(ResourceType = typeof(InputInfo), Name = "Customer_DealerName_Label")]
        public string DealerName { get; set; }

        /// <summary>
        /// Minimum and maximum length are both 10, so any given value must be exactly ten
        /// characters and pass the Numeric check. "5551234567" passes, while "555-123-4567" (12
        /// characters) fails on length. Null skips both checks.
        /// </summary>
        [DataMember]
        [StringLength(10, MinimumLength = 10, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeStringLength")]
        [CommonValidators.Numeric]

        [FieldDescription(typeof(InputInfo), "Customer_DealerPhoneNumber_Description")]
        [PlaceHolder(typeof(InputInfo), "Customer_DealerPhoneNumber_PlaceHolder")]
        [Display(ResourceType = typeof(InputInfo), Name = "Customer_DealerPhoneNumber_Label")]
        public string DealerPhoneNumber { get; set; }

        /// <summary>
        /// Optional address. It is checked for shape and for a 255-character limit only when a
        /// value is supplied.
        /// </summary>
        [DataMember]
        [EmailAddress]
        [StringLength(255, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeStringLength")]
        [FieldDescription(typeof(InputInfo), "Customer_DealerEmail_Description")]
        [PlaceHolder(typeof(InputInfo), "Customer_DealerEmail_PlaceHolder")]
        [Display(ResourceType = typeof(InputInfo), Name = "Customer_DealerEmail_Label")]
        public string DealerEmail { get; set; }

        /// <summary>
        /// Only a length cap applies. No URL format is enforced, so any text up to 255 characters
        /// is accepted.
        /// </summary>
        [DataMember]
        [StringLength(255, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeStringLength")]
        [FieldDescription(typeof(InputInfo), "Customer_DealerWebsite_Description")]
        [PlaceHolder(typeof(InputInfo), "Customer_DealerWebsite_PlaceHolder")]
        [Display(ResourceType = typeof(InputInfo), Name = "Customer_DealerWebsite_Label")]
        public string DealerWebsite { get; set; }

        /// <summary>
        /// Has no validation attributes at all, so any value, including null, passes.
        /// </summary>
        [DataMember]
        [FieldDescription(typeof(InputInfo), "EmailConfiguration_Username_Description")]
        [PlaceHolder(typeof(InputInfo), "EmailConfiguration_Username_PlaceHolder")]
        [Display(ResourceType = typeof(InputInfo), Name = "EmailConfiguration_Username_Label")]
        public string EmailUsername { get; set; }

        /// <summary>
        /// Allows up to 512 characters, twice the limit of most text fields here. Nothing requires
        /// it or restricts its characters.
        /// </summary>
        [DataMember]
        [StringLength(512, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeStringLength")]
        [FieldDescription(typeof(InputInfo), "EmailConfiguration_Password_Description")]
        [PlaceHolder(typeof(InputInfo), "EmailConfiguration_Password_PlaceHolder")]
        [Display(ResourceType = typeof(InputInfo), Name = "EmailConfiguration_Password_Label")]
        public string EmailPassword { get; set; }

        /// <summary>
        /// Optional. A null value passes EmailAddressAttribute, so only a non-empty value is
        /// checked for address shape.
        /// </summary>
        [DataMember]
        [EmailAddress]
        [DisplayName("Reply Address")]
        [FieldDescription(typeof(InputInfo), "EmailConfiguration_ReplyAddress_Description")]
        [PlaceHolder(typeof(InputInfo), "EmailConfiguration_ReplyAddress_PlaceHolder")]
        [Display(ResourceType = typeof(InputInfo), Name = "EmailConfiguration_ReplyAddress_Label")]
        public string EmailReplyAddress { get; set; }

        /// <summary>
        /// Capped at 255 characters with no host-name format rule.
        /// </summary>
        [DataMember]
        [StringLength(255, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeStringLength")]
        [DisplayName("SMTP Server")]
        [FieldDescription(typeof(InputInfo), "EmailConfiguration_HostAddress_Description")]
        [PlaceHolder(typeof(InputInfo), "EmailConfiguration_HostAddress_PlaceHolder")]
        [Display(ResourceType = typeof(InputInfo), Name = "EmailConfiguration_HostAddress_Label")]
        public string EmailHostAddress { get; set; }        

        /// <summary>
        /// The backing field starts at 25, so an instance built without setting EmailHostPort
        /// reports port 25 instead of 0.
        /// </summary>
        private int emailPort = 25;
        /// <summary>
        /// The range 1 to 65535 excludes 0. An explicitly assigned 0 fails validation even though
        /// the default of 25 passes.
        /// </summary>
        [Range(1, 65535, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRange")]
        [DisplayName("SMTP Port")]
        [FieldDescription(typeof(InputInfo), "EmailConfiguration_HostPort_Description")]
        [PlaceHolder(typeof(InputInfo), "EmailConfiguration_HostPort_PlaceHolder")]
        [Display(ResourceType = typeof(InputInfo), Name = "EmailConfiguration_HostPort_Label")]
        public int EmailHostPort { get => emailPort; set => emailPort = value; }

        /// <summary>
        /// The value is a non-nullable bool defaulting to false, so it always holds either true or
        /// false.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DisplayName("Enable SSL")]
        [FieldDescription(typeof(InputInfo), "EmailConfiguration_EnableSSL_Description")]
        [PlaceHolder(typeof(InputInfo), "EmailConfiguration_EnableSSL_PlaceHolder")]
        [Display(ResourceType = typeof(InputInfo), Name = "EmailConfiguration_EnableSSL_Label")]
        public bool EmailEnableSSL { get; set; }

        /// <summary>
        /// Plain backing field with no default, so ServerAddress stays null until it is set and
        /// then fails Required.
        /// </summary>
        private string serverAddress;
        /// <summary>
        /// Required and at most 64 characters. No character blocklist or address format is applied.
        /// </summary>
        [DataMember]
        [StringLength(64, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeStringLength")]
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [Display(ResourceType = typeof(InputInfo), Name = "CommunicationServer_ServerAddress_Label")]
        [PlaceHolder(typeof(InputInfo), "CommunicationServer_ServerAddress_PlaceHolder")]
        [FieldDescription(typeof(InputInfo), "CommunicationServer_ServerAddress_Description")]
        public string ServerAddress { get => serverAddress; set => serverAddress = value; }

        /// <summary>
        /// Has no validation rule. It defaults to false when not supplied.
        /// </summary>
        [DataMember]
        public bool SendTestEmail { get; set; }

        /// <summary>
        /// Has no validation or length rule, so any string or null is accepted as it is.
        /// </summary>
        [DataMember]
        public string Language { get; set; }
    }
}
