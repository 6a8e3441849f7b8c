/*
 * Holds the request and response shapes that the administrator endpoints bind from and return:
 * keep-alive echoes, privilege lookups and updates, authentication options, TOTP enrollment and
 * removal, password change, deletion, lookup, paging and patch updates. The types carry data, and
 * their only logic is constructors that copy values in or set defaults. Data annotations on the
 * password-change fields supply validation and display metadata during model binding.
 * Serialization of the lookup response follows data-contract rules.
 */
using Microsoft.AspNetCore.Mvc.ModelBinding.Validation;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Auth.Abstract.Config;
using ProtectorNet.CommonActors;
using CommonValidators;
using ProtectorNet.Db;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebAPI.Controllers.AdministratorService;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace ProtectorNet.WebServices.AdministratorService
{
    #region admin login
    #region GenericClasses for all
    /// <summary>
    /// A minimal administrator reference carrying just an id and a name.
    /// </summary>
    public class LimitedAdmin
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }

    public class KeepAliveRequest
    {
        public string Echo { get; set; }
    }
    public class KeepAliveResponse
    {
        public ResponseStatus ResponseStatus { get; set; }

        public string Echo { get; set; }
    }
    #endregion


    #endregion


    /// <summary>
    /// Privileges are grouped by permission, and each permission maps to a list of entries. The
    /// same permission can therefore appear several times, with allow or deny entries scoped
    /// differently.
    /// </summary>
    public class FindAdministratorPrivilegesResponse
    {
        #region Data

        /// <summary>
        /// Security Group array.
        /// </summary>
        public List<int> SecurityGroups { get; set; }

        /// <summary>
        /// List of Permissions privileges
        /// </summary>
        public Dictionary<Permissions, List<PrivilegeInfo>> Privileges { get; set; }
        #endregion
    }

    /// <summary>
    /// ValidateNever makes MVC skip model validation for this type, so any string is accepted for
    /// Options.
    /// </summary>
    [ValidateNever]
    public class FIDOMake
    {
        public string Options { get; set; }
    }

    /// <summary>
    /// Each scope field is nullable, so one entry may be limited to a partition, an actor, a
    /// security group, any mix of these, or none of them.
    /// </summary>
    public class PrivilegeInfo
    {
        public bool Allow { get; set; }

        public int? PartitionId { get; set; }

        public int? ActorId { get; set; }

        public int? SecurityGroupId { get; set; }
    }
    /// <summary>
    /// Nested first by permission and then by an integer key; each pair gives a privilege mode and
    /// a list of actor ids.
    /// </summary>
    public class UpdateAdministratorPrivileges
    {
        public Dictionary<Permissions, Dictionary<int, PermissionPrivilege>> Privileges { get; set; }
    }
    public class PermissionPrivilege
    {
        public PrivilegeMode Mode { get; set; }

        public List<int> Actors { get; set; }
    }


    /// <summary>
    /// Collects the options a client needs before login or enrollment: allowed methods, invitation
    /// settings, password rules and which second factors are available.
    /// </summary>
    public class AuthOptionsResponse
    {

        public List<AuthenticationMethod> Methods { get; set; }

        /// <summary>
        /// Indicates whether admin invitations are allowed ie if to show the link prompting for one to be sent.
        /// </summary>
        public bool InvitationsEnabled { get; set; }

        /// <summary>
        /// Maximum amount of time invitation is valid before it expires
        /// </summary>
        public int InvitationDuration { get; set; }

        /// <summary>
        /// Minimum length of a password
        /// </summary>
        public int MinPasswordLength { get; set; }

        /// <summary>
        /// Maximum length of a password
        /// </summary>
        public int MaxPasswordLength { get; set; }

        /// <summary>
        /// Flags
        /// </summary>
        public PasswordRequirementFlags PasswordRequirements { get; set; }

        /// <summary>
        /// Admin will have to update their password regularly
        /// </summary>
        public int PasswordExpiry { get; set; }

        /// <summary>
        /// Server indicates whether it can support TOTP
        /// </summary>
        public bool EnableTOTP { get; set; }

        /// <summary>
        /// Server indicates whether it can support WebAuthn
        /// </summary>
        public bool EnableWebAuthn { get; set; }
    }

    /// <summary>
    /// Code is the one-time code that EnrollTotp verifies against the pending session secret before
    /// anything is saved.
    /// </summary>
    public class EnrollTOTPRequest
    {
        public string Code { get; set; }
    }

    public class RemoveTFARequest
    {
        /// <summary>
        /// Administrator's password
        /// </summary>
        public string Password { get; set; }
    }



    public class AvailablePartitions
    {
    }
    /// <summary>
    /// Maps partition ids to names by deriving from Dictionary itself, with ResponseStatus added
    /// alongside the entries.
    /// </summary>
    public class AvailablePartitionsResponse : Dictionary<int, string>
    {

        public AvailablePartitionsResponse()
        {
        }
        /// <summary>
        /// Copies each pair one at a time. Keys cannot clash because the source is also a
        /// dictionary, and a null argument throws as soon as the loop starts.
        /// </summary>
        public AvailablePartitionsResponse(Dictionary<int, string> partitions)
        {
            foreach (var kvp in partitions)
                this.Add(kvp.Key, kvp.Value);
        }

        public ResponseStatus ResponseStatus { get; set; }
    }

    public class AvailablePermissionsResponse
    {
        public List<PermissionMetadata> Permissions
        {
            get;
            set;
        }
    }
    /// <summary>
    /// Only NewPassword and PasswordConfirmation are Required. Password has no Required attribute,
    /// so a request may omit it at binding time.
    /// </summary>
    public class ChangePassword
    {
        [DataMember]
        [Display(Name = "Administrator_Password_Label", ResourceType = typeof(Lang.InputInfo))]
        [FieldDescription(typeof(Lang.InputInfo), "Administrator_Password_Description")]
        [PlaceHolder(typeof(Lang.InputInfo), "Administrator_Password_PlaceHolder")]
        [MayNotContainValidator('<', '>')]
        public string Password { get; set; }

        /// <summary>
        /// Compare marks ModelState invalid unless NewPassword exactly equals PasswordConfirmation,
        /// so a mismatch is caught during model binding.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DataMember]
        [Display(Name = "Administrator_Password_Label", ResourceType = typeof(Lang.InputInfo))]
        [Compare("PasswordConfirmation")]
        [FieldDescription(typeof(Lang.InputInfo), "Administrator_Password_Description")]
        [PlaceHolder(typeof(Lang.InputInfo), "Administrator_Password_PlaceHolder")]
        [MayNotContainValidator('<', '>')]
        public string NewPassword { get; set; }

        /// <summary>
        /// The display name here is a literal string rather than a resource key, unlike the two
        /// fields above.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DataMember]
        [Display(Name = "Password Confirmation")]
        [FieldDescription(typeof(Lang.InputInfo), "Administrator_PasswordConfirmation_Description")]
        [PlaceHolder(typeof(Lang.InputInfo), "Administrator_PasswordConfirmation_PlaceHolder")]
        [MayNotContainValidator('<', '>')]
        public string PasswordConfirmation { get; set; }
    }
    public class ChangePasswordResponse
    {
        public ResponseStatus ResponseStatus { get; set; }
        public System.DateTime? Expiry { get; set; }
    }

    public class DeleteAdministrator
    {
        public int Id { get; set; }
    }
    public class DeleteAdministratorResponse
    {
        public int Id { get; set; }
        public ResponseStatus ResponseStatus { get; set; }
    }






    /// <summary>
    /// With DataContract, DataContractSerializer writes only the DataMember-marked properties, so a
    /// new property needs DataMember to appear in that output.
    /// </summary>
    [DataContract]
    public class FindAdministratorResponse
    {
        #region Constructors
        public FindAdministratorResponse()
        {
        }

        public FindAdministratorResponse(Administrator administrator)
        {
            Administrator = administrator;
        }
        #endregion

        #region Data
        [DataMember]
        public Administrator Administrator { get; set; }

        [DataMember]
        public System.DateTime? Lockout { get; set; }

        [DataMember]
        public TFAMethod TFA { get; set; }

        [DataMember]
        public PasswordReqs PasswordReqs { get; set; }

        [DataMember]
        public ResponseStatus ResponseStatus { get; set; }

        #endregion
    }

    public class PartitionPrivilege
    {
        /// <summary>
        /// This is the only constructor and it assigns Permissions, so the empty-list initializer
        /// is always replaced by the argument, which may be null.
        /// </summary>
        public PartitionPrivilege(int partitionId, IEnumerable<string> permissions)
        {
            PartitionId = partitionId;
            Permissions = permissions;
        }

        public int PartitionId
        {
            get;
            set;
        }
        public IEnumerable<string> Permissions
        {
            get;
            set;
        } = new List<string>();
    }
    /// <summary>
    /// Permissions has no setter, so it starts empty and can only be filled through the existing
    /// list, never replaced.
    /// </summary>
    public class PartitionPrivileges
    {
        /// <summary>
        /// Unique id of the partition
        /// </summary>
        [Description("Unique id of the partition")]
        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = "AttributeRequired")]
        public int PartitionId { get; set; }

        /// <summary>
        /// Associated Permission
        /// </summary>
        [Description("Associated Permissions")]
        public List<Permissions> Permissions
        {
            get;
        } = new List<Permissions>();
    }

    public class PermissionCategoryInfo
    {
        /// <summary>
        /// Assigning the getter-only Permissions is allowed because it happens in the constructor.
        /// It replaces the empty initializer with the given sequence.
        /// </summary>
        public PermissionCategoryInfo(string name, IEnumerable<string> permissions)
        {
            Name = name;
            Permissions = permissions;
        }
        public string Name { get; set; }
        public IEnumerable<string> Permissions
        {
            get;
        } = new List<string>();
    }



    public class QueryAdministrators : GenericPagedRequest<Administrator>
    {
        /// <summary>
        /// Returns all items with an id relating to priveleges for the specified partition, it does not matter wether the privelege is granted or not
        /// </summary>

        public int? PartitionId { get; set; }

        /// <summary>
        /// Defaults to page one with up to 500 administrators per page when the client supplies no
        /// paging values.
        /// </summary>
        public QueryAdministrators()
            : base()
        {
            this.PerPage = 500;
            this.PageNumber = 1;
        }
    }

    public class QueryAdministratorsResponse :
        IPagedResultSet<Administrator>
    {

        #region Constructors
        public QueryAdministratorsResponse()
            : base()
        {
        }

        /// <summary>
        /// Copies the paging fields from any result set. Results shares the same list instance, and
        /// ResponseStatus stays null.
        /// </summary>
        public QueryAdministratorsResponse(IPagedResultSet<Administrator> results)
        {
            this.TotalRecords = results.TotalRecords;
            this.Results = results.Results;
            this.OrderedBy = results.OrderedBy;
        }
        #endregion

        #region Data
        public int TotalRecords { get; set; }

        public List<Administrator> Results { get; set; }

        public string OrderedBy
        {
            get;
            set;
        }

        public ResponseStatus ResponseStatus { get; set; }


        #endregion

    }


    public class RemovePrivilegeResponse
    {
        public ResponseStatus ResponseStatus { get; set; }
    }

    /// <summary>
    /// Carries an array of property patches rather than a full administrator object.
    /// </summary>
    public class UpdateAdministrator : IPatchRequest
    {
        public ModelBinder.PatchPropertyUpdate[] Properties
        {
            get; set;
        }


    }

    public class UpdateAdministratorResponse : IPatchResponse
    {

        public ResponseStatus ResponseStatus { get; set; }
        public int Id { get; set; }
        public int Changes { get; set; }
    }
}
