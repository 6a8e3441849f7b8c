/*
 * Lets a signed-in administrator enrol an authenticator-app (TOTP) second factor, and declares the
 * request and response shapes used for administrator management. The enrolment endpoint resolves
 * the caller's session and a database context, then runs its checks in order: the tenant has TOTP
 * turned on, the caller holds the right privilege, the login method supports a second factor, and
 * nothing is enrolled yet. It then checks a code against a secret already kept in the HTTP
 * session. Only if every check passes does it store the encrypted secret, record the activity and
 * save both in a single `SaveChangesAsync` call.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using OtpNet;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Security;
using ProtectorNet.WebAPI.Controllers.AdministratorService;
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc.ModelBinding.Validation;
using DTOs = ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.AdministratorService
{
    /// <summary>
    /// The comma-separated list means a request signed in under any one of the three schemes
    /// reaches the actions.
    /// </summary>
    [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
    [ServiceDescription("Administrators Service", "Manage administrators and permissions")]
    public partial class AdministratorController : SydeRo
    {
        [HttpPut("/api/Administrators/TOTP")]
        public async Task<IActionResult> SetupTOTPTFA([FromBody] EnrollTOTPRequest request)
        {
            // The session supplies the tenant, the administrator id, the sys-admin flag and the
            // privileges that every later check reads.
            var session = await GetAdminSession();

            using var db = await GetDb();

            // This returns 404 when the tenant has no auth config or `EnableTOTP` is anything
            // other than true, so the endpoint acts as if it does not exist where TOTP is off.
            if (!_authConfigManager.TryGetConfig(session.TenantId, out var tfaConfig) || tfaConfig.TFA.EnableTOTP != true)
                return NotFound();

            // `Credentials` is loaded eagerly because both the enrolment check and the final write
            // go through `Credentials.TOTPHash`.
            Administrator? adminToUpdate = await db.Administrators.Include(e => e.Credentials).FilterSoftDeleted().FirstOrDefaultAsync(e =>
            e.Id == session.AdministratorId
            );
            if (adminToUpdate == null)
                return NotFound();
            // Only the first `Update_Security` entry is used. If the privilege list has several
            // entries for it, the rest are ignored.
            var perm = session.GetPrivileges().Where(e => e.PermissionId == "Update_Security").FirstOrDefault();
            // Sys-admins skip the privilege check. Anyone else needs an `Update_Security` entry
            // with `Allow` set. Having no entry, or one with `Allow == false`, gives the same
            // rejection.
            if (session.IsSysAdmin == false && (perm == null || perm.Allow == false))
            {
                return await ReturnValidationError(adminToUpdate, new ValidationResult($"Not Allowed. Please Contact Your System Admin."));
            }

            // OAuth logins (OIDC and PKCE) cannot carry a second factor here, so they are refused
            // before any secret is read.
            if (adminToUpdate.AuthenticationMethod == AuthenticationMethod.OAuth
                || adminToUpdate.AuthenticationMethod == AuthenticationMethod.OAuth)
            {
                return await ReturnValidationError(null, new ValidationResult($"Two factor authentication not supported by authentication method {adminToUpdate.AuthenticationMethod.ToString()}"));
            }

            // Either a stored TOTP hash or a linked authenticator counts as an existing enrolment.
            // Refusing here keeps a second enrolment from overwriting the first.
            if (!string.IsNullOrEmpty(adminToUpdate.Credentials.TOTPHash) ||
                adminToUpdate.AuthenticatorId.HasValue == true)
            {
                return await ReturnValidationError(null, new ValidationResult($"Administrator already has two factor enrolled."));
            }
            // The secret is expected to be in the session under this key before this request. The
            // client only sends a code made from it, never the secret itself.
            HttpContext.Session.TryGetValue("tfa:totpSecret", out var secret);
            if (secret == null)
                return await ReturnValidationError(null, new ValidationResult("No pending TOTP secret to confirm."));
            var totp = new Totp(secret);
            // `VerifyTotp` checks the code against the current UTC time.
            // `RfcSpecifiedNetworkDelay` also accepts one time step before and one after. With the
            // default 30-second step, a code from the previous or next step still passes. The
            // matched step is discarded.
            if (totp.VerifyTotp(request.Code, out var _, VerificationWindow.RfcSpecifiedNetworkDelay) == false)
            {
                return await ReturnValidationError(null, new ValidationResult("TOTP code provided is not valid."));
            }
            
            // Only the encrypted secret is persisted. The raw bytes stay in the session.
            adminToUpdate.Credentials.TOTPHash = RijndaelEncrypter.Encrypt(secret);
            // The factory gets the same context, so anything it adds is saved by the
            // `SaveChangesAsync` below, together with the hash, in one call.
            _adminActivityFactory.Create(db, adminToUpdate, ActivityType.TFATOTPAdded);

            // `changes` is the number of entity state entries EF Core wrote. It goes back to the
            // client alongside the id.
            var changes = await db.SaveChangesAsync();

            //Return the ID 
            return Ok(new DTOs.GenericUpdateResponse(adminToUpdate.Id, changes));
        }

    }
    public class LimitedAdmin
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
    public class GenerateAPIRequest
    {
        /// <summary>
        /// Nullable, so a request may leave the expiry out entirely.
        /// </summary>
        public int? Expiry { get; set; }
    }
    public class KeepAliveRequest
    {
        public string Echo { get; set; }
    }
    public class KeepAliveResponse
    {
        public DTOs.ResponseStatus ResponseStatus { get; set; }
        public string Echo { get; set; }
    }
    public class FindAdministratorPrivilegesResponse
    {
        public List<int> SecurityGroups { get; set; }
        public Dictionary<ProtectorNet.Db.Permissions, List<PrivilegeInfo>> Privileges { get; set; }
    }
    /// <summary>
    /// `ValidateNever` tells MVC to skip model validation for this type and its properties.
    /// </summary>
    [ValidateNever]
    public class FIDOMake
    {
        public string Options { get; set; }
    }

    public class PrivilegeInfo
    {
        public bool Allow { get; set; }
        public int? PartitionId { get; set; }
        public int? ActorId { get; set; }
        public int? SecurityGroupId { get; set; }
    }

    public class ExportAdministratorPrivileges
    {
        public string Name { get; set; }

        /// <summary>
        /// Keyed by permission, then by an integer key. Each entry holds a mode and a list of actor
        /// ids.
        /// </summary>
        public Dictionary<Permissions, Dictionary<int, PermissionPrivilege>> Privileges { get; set; }
    }
    public class UpdateAdministratorPrivileges
    {
        public Dictionary<Permissions, Dictionary<int, PermissionPrivilege>> Privileges { get; set; }
    }

    public class PermissionPrivilege
    {
        public PrivilegeMode Mode { get; set; }
        public List<int> Actors { get; set; }
    }
    public class OAuthProviderOption
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }
    public class AuthOptionsResponse
    {
        public List<AuthenticationMethod> Methods { get; set; }
        public List<OAuthProviderOption> OAuthProviders { get; set; }
        public bool InvitationsEnabled { get; set; }
        public int InvitationDuration { get; set; }
        public int MinPasswordLength { get; set; }
        public int MaxPasswordLength { get; set; }
        /// <summary>
        /// Flags type, so several password requirements can be combined in one value.
        /// </summary>
        public Auth.Abstract.Config.PasswordRequirementFlags PasswordRequirements { get; set; }
        public int PasswordExpiry { get; set; }
        public bool EnableTOTP { get; set; }
        public bool EnableWebAuthn { get; set; }
    }
    public class EnrollTOTPRequest
    {
        public string Code { get; set; }
    }
    public class RemoveTFARequest
    {
        public string Password { get; set; }
    }
    public class ParsePrivilegeTemplateFile
    {
        public string FileString { get; set; }
    }
    public class ImportPrivlegeFromFile
    {
        public List<PrivilegeTemplateArrayItem> ParsedData { get; set; }
    }
    public class AvailablePartitions
    {

    }
    /// <summary>
    /// The response is itself the id-to-name map. `ResponseStatus` is an extra property next to the
    /// entries.
    /// </summary>
    public class AvailablePartitionsResponse : Dictionary<int, string>
    {
        public AvailablePartitionsResponse() { }
        public AvailablePartitionsResponse(Dictionary<int, string> partitions)
        {
            // The pairs are copied one by one. The source is a dictionary, so keys are unique and
            // `Add` cannot hit a duplicate.
            foreach (var kvp in partitions)
                this.Add(kvp.Key, kvp.Value);
        }
        public DTOs.ResponseStatus ResponseStatus { get; set; }
    }
    public class AvailablePermissionsResponse
    {
        public List<Auth.Abstract.PermissionMetadata> Permissions { get; set; }
    }

    public class ChangePassword
    {
        /// <summary>
        /// `Password` has no `Required` attribute, unlike the two fields below, so model validation
        /// accepts a request without it.
        /// </summary>
        [DataMember]
        [Display(Name = nameof(Lang.InputInfo.Administrator_Password_Label), ResourceType = typeof(Lang.InputInfo))]
        [FieldDescription(typeof(Lang.InputInfo), nameof(Lang.InputInfo.Administrator_Password_Description))]
        [PlaceHolder(typeof(Lang.InputInfo), nameof(Lang.InputInfo.Administrator_Password_PlaceHolder))]
        [CommonValidators.MayNotContainValidator('<', '>')]
        public string Password { get; set; }

        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DataMember]
        [Display(Name = nameof(Lang.InputInfo.Administrator_Password_Label), ResourceType = typeof(Lang.InputInfo))]
        [Compare(nameof(PasswordConfirmation))]
        [FieldDescription(typeof(Lang.InputInfo), nameof(Lang.InputInfo.Administrator_Password_Description))]
        [PlaceHolder(typeof(Lang.InputInfo), nameof(Lang.InputInfo.Administrator_Password_PlaceHolder))]
        [CommonValidators.MayNotContainValidator('<', '>')]
        public string NewPassword { get; set; }

        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DataMember]
        [Display(Name = "Password Confirmation")]
        [FieldDescription(typeof(Lang.InputInfo), nameof(Lang.InputInfo.Administrator_PasswordConfirmation_Description))]
        [PlaceHolder(typeof(Lang.InputInfo), nameof(Lang.InputInfo.Administrator_PasswordConfirmation_PlaceHolder))]
        [CommonValidators.MayNotContainValidator('<', '>')]
        public string PasswordConfirmation { get; set; }
    }
    public class ChangePasswordResponse
    {
        public DTOs.ResponseStatus ResponseStatus { get; set; }
        public DateTime? Expiry { get; set; }
    }
    public class DeleteAdministrator
    {
        public int Id { get; set; }
    }
    public class DeleteAdministratorResponse
    {
        public int Id { get; set; }
        public DTOs.ResponseStatus ResponseStatus { get; set; }
    }
    /// <summary>
    /// With `DataContract`, a `DataContractSerializer` writes only the members marked `DataMember`.
    /// Every property here carries the attribute.
    /// </summary>
    [DataContract]
    public class FindAdministratorResponse
    {
        public FindAdministratorResponse() { }
        public FindAdministratorResponse(Administrator administrator)
        {
            this.Administrator = administrator;
        }
        [DataMember]
        public Administrator Administrator { get; set; }

        [DataMember]
        public DateTime? Lockout { get; set; }

        [DataMember]
        public Auth.Abstract.TFAMethod TFA { get; set; }

        [DataMember]
        public int MaxAPIKeyExpiry { get; set; }
        [DataMember]
        public bool PushSubscription { get; set; }

        [DataMember]
        public PasswordReqs PasswordReqs { get; set; }

        [DataMember]
        public DTOs.ResponseStatus ResponseStatus { get; set; }

        [DataMember]
        public string InviteKey { get; set; }
    }
    public class PartitionPrivilege
    {
        public int PartitionId { get; set; }
        /// <summary>
        /// The name of the permission
        /// </summary>
        public IEnumerable<string> Permissions { get; set; } = new List<string>();

        /// <summary>
        /// The constructor argument replaces the default empty list, so `Permissions` holds
        /// whatever enumerable the caller passed.
        /// </summary>
        public PartitionPrivilege(int partitionId, IEnumerable<string> permissions)
        {
            PartitionId = partitionId;
            Permissions = permissions;
        }
    }
    public class PartitionPrivileges
    {
        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = "AttributeRequired")]
        [System.ComponentModel.Description("Unique id of the partition")]
        public int PartitionId { get; set; }

        [System.ComponentModel.Description("Associated Permissions")]
        public List<Permissions> Permissions { get; } = new List<Permissions>();
    }
    public class PermissionCategoryInfo
    {
        public string Name { get; set; }
        /// <summary>
        /// Also get-only, but a constructor may still assign it. The constructor below replaces the
        /// initial empty list.
        /// </summary>
        public IEnumerable<string> Permissions { get; } = new List<string>();
        public PermissionCategoryInfo(string name, IEnumerable<string> permissions)
        {
            Name = name;
            Permissions = permissions;
        }
    }
    public class QueryAdministrators : DTOs.GenericPagedRequest<ProtectorNet.Db.Administrator>
    {
        /// <summary>
        /// These defaults are set in the constructor. Binding runs after construction, so a request
        /// that supplies `PerPage` or `PageNumber` overrides them, and one that does not gets 500
        /// per page starting at page 1.
        /// </summary>
        public QueryAdministrators()
        {
            PerPage = 500;
            PageNumber = 1;
        }
        public int? PartitionId { get; set; }
    }

    public class QueryAdministratorsResponse : DTOs.IPagedResultSet<Administrator>
    {
        public QueryAdministratorsResponse() { }
        /// <summary>
        /// Copies the three paged-result fields. `ResponseStatus` is not copied and stays null.
        /// </summary>
        public QueryAdministratorsResponse(DTOs.IPagedResultSet<Administrator> results)
        {
            this.TotalRecords = results.TotalRecords;
            this.Results = results.Results;
            this.OrderedBy = results.OrderedBy;
        }
        public int TotalRecords { get; set; }
        public List<Administrator> Results { get; set; }
        public string OrderedBy { get; set; }
        public DTOs.ResponseStatus ResponseStatus { get; set; }
    }
    public class RemovePrivilegeResponse
    {
        public DTOs.ResponseStatus ResponseStatus { get; set; }
    }

    public class UpdateAdministrator : DTOs.IPatchRequest
    {
        /// <summary>
        /// Each element describes one property change to apply to an administrator.
        /// </summary>
        public ModelBinder.PatchPropertyUpdate[] Properties { get; set; }
    }
    public class UpdateAdministratorResponse : DTOs.IPatchResponse
    {
        #region MARKER SERVICE INTERFACE
        public DTOs.ResponseStatus ResponseStatus { get; set; }
        #endregion

        /// <summary>
        /// Mirrors the update endpoint above, which reports the affected id and the number of
        /// changes saved.
        /// </summary>
        public int Id { get; set; }
        public int Changes { get; set; }
    }
}
