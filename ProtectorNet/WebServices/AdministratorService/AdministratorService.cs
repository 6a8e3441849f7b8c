/*
 * Defines the request body for creating an administrator, plus two small response types that pair
 * a result with a ResponseStatus. Validation is done entirely by attributes: Required and
 * StringLength bound the username, RequiredIf makes the names and email mandatory only for Local
 * authentication, and MayNotContainValidator carries a character list for each field. Display,
 * FieldDescription and PlaceHolder point at InputInfo resources for form text, while error text
 * comes from keys in the Validation resources. Privileges, security groups and the remaining
 * settings carry no validation attributes here.
 */
using System.Runtime.Serialization;
using ProtectorNet.WebAPI.Common.DTOs;
using CommonValidators;
using System.Collections.Generic;
using ProtectorNet.Lang;
using ProtectorNet.Db;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.CommonActors;
using System.Linq;

namespace ProtectorNet.WebServices.AdministratorService
{
    // Do NOT inherit from BasicInvitation or from Administrator
    public class AddAdministrator
    {
        /// <summary>
        /// Both name fields have StringLength without Required, so null passes the length check.
        /// RequiredIf ties them to AuthenticationMethod being Local. A present value must be 2 to
        /// 64 characters.
        /// </summary>
        [DataMember]
        [StringLength(64, MinimumLength = 2, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [RequiredIf(nameof(AuthenticationMethod), AuthenticationMethod.Local)]
        [MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '(', ')', '@', '!', '<', '>', '+', '=', '\\', '/', ':', ';', '"', '~', ',' })]
        [Display(Name = nameof(InputInfo.Administrator_FirstName_Label), ResourceType = typeof(InputInfo))]
        [FieldDescription(typeof(InputInfo), nameof(InputInfo.Administrator_FirstName_Description))]
        [PlaceHolder(typeof(InputInfo), nameof(InputInfo.Administrator_FirstName_PlaceHolder))]
        public string FirstName { get; set; }

        /// <summary>
        /// Carries the same validation as FirstName, including an identical character list, but
        /// takes its label, description and placeholder from the LastName resources.
        /// </summary>
        [DataMember]
        [StringLength(64, MinimumLength = 2, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [RequiredIf(nameof(AuthenticationMethod), AuthenticationMethod.Local)]
        [MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '(', ')', '@', '!', '<', '>', '+', '=', '\\', '/', ':', ';', '"', '~', ',' })]
        [Display(Name = nameof(InputInfo.Administrator_LastName_Label), ResourceType = typeof(InputInfo))]
        [FieldDescription(typeof(InputInfo), nameof(InputInfo.Administrator_LastName_Description))]
        [PlaceHolder(typeof(InputInfo), nameof(InputInfo.Administrator_LastName_PlaceHolder))]
        public string LastName { get; set; }



        /// <summary>
        /// Required rejects null and, by its default setting, an empty string, so unlike the name
        /// fields this value must be 2 to 255 characters on every request. Its character list
        /// differs from the name lists by leaving out '@', '\\' and ','. Its form text is taken
        /// from the Administrator_Email resources rather than resources named for the username.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [StringLength(255, MinimumLength = 2, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '(', ')', '!', '<', '>', '+', '=', '/', ':', ';', '"', '~' })]
        [Display(Name = nameof(InputInfo.Administrator_Email_Label), ResourceType = typeof(InputInfo))]
        [FieldDescription(typeof(InputInfo), nameof(InputInfo.Administrator_Email_Description))]
        [PlaceHolder(typeof(InputInfo), nameof(InputInfo.Administrator_Email_PlaceHolder))]
        [Description("Unique Username of the administrator")]
        public string Username { get; set; }


        /// <summary>
        /// The EmailAddress check lets null through, so presence is enforced only by RequiredIf
        /// when AuthenticationMethod is Local.
        /// </summary>
        [RequiredIf(nameof(AuthenticationMethod), AuthenticationMethod.Local)]
        [DataMember]
        [System.ComponentModel.DataAnnotations.EmailAddress]
        public string EmailAddress { get; set; }

        /// <summary>
        /// There is no Required and no minimum length, so a null or empty password passes these
        /// attributes; only the 255 upper bound and the '&lt;' and '&gt;' list apply.
        /// </summary>
        [DataMember]
        [StringLength(255, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [Display(Name = nameof(InputInfo.Administrator_Password_Label), ResourceType = typeof(InputInfo))]
        [FieldDescription(typeof(InputInfo), nameof(InputInfo.Administrator_Password_Description))]
        [PlaceHolder(typeof(InputInfo), nameof(InputInfo.Administrator_Password_PlaceHolder))]
        [MayNotContainValidator(new char[] { '<', '>' })]
        public string Password { get; set; }

        /// <summary>
        /// Validated exactly like Password; no attribute in this class checks that the two values
        /// match.
        /// </summary>
        [DataMember]
        [StringLength(255, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [Display(Name = nameof(InputInfo.Administrator_PasswordConfirmation_Label), ResourceType = typeof(InputInfo))]
        [FieldDescription(typeof(InputInfo), nameof(InputInfo.Administrator_PasswordConfirmation_Description))]
        [PlaceHolder(typeof(InputInfo), nameof(InputInfo.Administrator_PasswordConfirmation_PlaceHolder))]
        [MayNotContainValidator(new char[] { '<', '>' })]
        public string PasswordConfirmation { get; set; }

        /// <summary>
        /// A plain bool, so an omitted value binds as false.
        /// </summary>
        [DataMember]
        [Bindable(true)]
        [Display(Name = nameof(InputInfo.Administrator_FullAccess_Label), ResourceType = typeof(InputInfo))]
        [FieldDescription(typeof(InputInfo), nameof(InputInfo.Administrator_FullAccess_Description))]
        [PlaceHolder(typeof(InputInfo), nameof(InputInfo.Administrator_FullAccess_PlaceHolder))]
        [Description("Set if the administrator is a system admin, gives access to all functionality in all partitions")]
        public bool SystemAdmin { get; set; }

        /// <summary>
        /// Nested map from a Permissions value to an int-keyed set of PermissionPrivilege entries.
        /// It has no validation attributes, so null or an empty map is not rejected here.
        /// </summary>
        [DataMember]
        public Dictionary<Permissions, Dictionary<int, PermissionPrivilege>> Privileges { get; set; }


        /// <summary>
        /// DefaultValue only documents Local and does not assign it; Local is also the zero value an
        /// unset enum property holds.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [DefaultValue(AuthenticationMethod.Local)]
        public AuthenticationMethod AuthenticationMethod { get; set; }

        /// <summary>
        /// A single string with no format or length attribute, so any list syntax is left to the
        /// code that reads it.
        /// </summary>
        [DataMember]
        [Description("List of IP addresses permitted to login to this account")]
        public string IPWhitelist { get; set; }

        [DataMember]
        public string Language { get; set; }

        /// <summary>
        /// May be null or hold duplicate ids; nothing in this class checks either.
        /// </summary>
        [DataMember]
        public List<int> SecurityGroups { get; set; }

        /// <summary>
        /// No attribute constrains it, so an omitted value binds as the enum's zero value.
        /// </summary>
        [DataMember]
        public AdminCredentialMethod CreationMethod { get; set; }

        /// <summary>
        /// Nullable, so a request can leave the dashboard out instead of sending zero.
        /// </summary>
        [DataMember]
        public int? DefaultDashboardId { get; set; }
    }

    /// <summary>
    /// Pairs an int Id, which reads 0 if never assigned, with a ResponseStatus.
    /// </summary>
    public class AddAdministratorResponse
    {
        public int Id { get; set; }

        public ResponseStatus ResponseStatus { get; set; }
    }

    public class AddPrivilegeResponse
    {
        public ResponseStatus ResponseStatus { get; set; }
    }
}
