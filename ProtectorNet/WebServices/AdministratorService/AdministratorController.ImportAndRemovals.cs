/*
 * Serves HTTP endpoints that turn an exported permission-template string into allow/deny entries,
 * map those entries into per-permission privilege lists for a partition, and change stored
 * administrator records. Those changes are deleting templates and administrators, zeroing login
 * attempts, setting or clearing a push token, blanking service-account key material and clearing
 * two-factor data. Each action gets the admin session and a database context, loads its target
 * through FilterSoftDeleted, changes tracked entity fields, usually records an activity through
 * _adminActivityFactory, and commits with one SaveChangesAsync. ParsePrivileges expands
 * per-partition mode rules into flat Privilege rows. ValidateSysAdminChange and
 * DeleteAdministrator both refuse a change that would leave a customer with no system
 * administrator.
 */
using LinqKit;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using MigraDoc.DocumentObjectModel;
using Newtonsoft.Json;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Config.Abstract;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.Lockset.Schlage.Common;
using ProtectorNet.Notifications.Abstract;
using ProtectorNet.Obsidian;
using ProtectorNet.Security;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.WebAPI;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebAPI.UserControllers.UserPushService;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using CommonActors = ProtectorNet.CommonActors;

namespace ProtectorNet.WebServices.AdministratorService
{
    /// <summary>
    /// Manages administrators and permissions
    /// </summary>
    public partial class AdministratorController : SydeRo
    {
        /// <summary>
        /// Import Administrator Policies From The Exported String
        /// </summary>
        /// <param name="request">Policy Import Request</param>
        [RequiresSysAdmin]
        [HttpPost("api/Administrators/Import/ParseFile")]
        public async Task<IActionResult> ParseFileString([FromBody] ParsePrivilegeTemplateFile request)
        {
            var session = await GetAdminSession();
            using var db = await GetDb();

            // FileString is JSON whose Allow and Deny properties are themselves JSON-encoded
            // string arrays, so it is deserialized twice: once here into the template item, then
            // each property again below.
            var newTimeplateItem = JsonConvert.DeserializeObject<PrivilegeTemplateItem>(request.FileString);

            // A body that deserializes to null, such as the JSON literal null, gets a validation
            // error instead of going further.
            if (newTimeplateItem == null)
                return await ReturnValidationError(null, new ValidationResult("Invalid File"));

            // Allow entries are added before deny entries and duplicates are kept, so Allow
            // ["A","B"] with Deny ["B"] yields A/true, B/true, B/false in that order.
            List<PrivilegeTemplateArrayItem> privilegeArray = new List<PrivilegeTemplateArrayItem>();
            var allowArray = JsonConvert.DeserializeObject<string[]>(newTimeplateItem.Allow);
            var denyArray = JsonConvert.DeserializeObject<string[]>(newTimeplateItem.Deny);

            foreach (var item in allowArray)
                privilegeArray.Add(new PrivilegeTemplateArrayItem { Allow = true, Id = item });

            foreach (var item in denyArray)
                privilegeArray.Add(new PrivilegeTemplateArrayItem { Allow = false, Id = item });


            return Ok(privilegeArray);
        }

        /// <summary>
        /// Import privileges from file
        /// </summary>
        /// <param name="request">Template of Policy</param>
        /// <param name="scopeId">Partition ID</param>
        [RequiresSysAdmin]
        [HttpPost("/api/Administrators/Import/PrivilegesFromFile/{scopeId}")]
        public async Task<ActionResult<FindAdministratorPrivilegesResponse>> ImportPrivilegesFromFile([FromBody] ImportPrivlegeFromFile request,
            [FromRoute] int scopeId)
        {
            var session = await GetAdminSession();
            using var db = await GetDb();
            Dictionary<Permissions, List<PrivilegeInfo>> privlegeResult = new Dictionary<Permissions, List<PrivilegeInfo>>();

            // Each entry is an Id plus an Allow flag, in the shape ParseFileString returns; ids
            // that Enum.TryParse rejects for Permissions are skipped without failing the import.
            foreach (var privilege in request.ParsedData)
            {
                if (!Enum.TryParse(privilege.Id, out Permissions permission))
                    continue;

                // The PermissionAttribute on the enum member supplies the category and scope used
                // by the partition filter below.
                var permissionAttribute = CommonActors.AttributeHelper.GetAttribute<CommonActors.PermissionAttribute>(permission);
                var permissionCategory = permissionAttribute.Category;
                var permissionScope = permissionAttribute.Scope;

                // For a non-zero scopeId, permissions with Global scope or in the System
                // category are dropped, while scopeId 0 keeps every parsed permission; importing
                // into partition 5 drops a Global permission but keeps a partition-scoped one.
                if (scopeId != 0 && (permissionScope == CommonActors.PermissionScope.Global || permissionCategory == CommonActors.PermissionCategory.System))
                    continue;

                // Entries are grouped by permission, so a permission listed once allowed and once
                // denied gets two PrivilegeInfo items in the same list, in file order.
                var privList = privlegeResult.GetValueOrDefault(permission);

                if (privList == null)
                {
                    privList = new List<PrivilegeInfo>();
                    privlegeResult.Add(permission, privList);
                }

                // Scope 0 maps to a null PartitionId and any other scopeId is stored as the
                // partition; neither an actor nor a security group is set.
                privList.Add(new PrivilegeInfo
                {
                    Allow = privilege.Allow,
                    ActorId = null,
                    PartitionId = scopeId == 0 ? null : scopeId,
                    SecurityGroupId = null
                });
            }

            // Nothing is written to the database; the grouped result is only returned to the
            // caller.
            return new FindAdministratorPrivilegesResponse { Privileges = privlegeResult };
        }

        /// <summary>
        /// Delete policy templates
        /// </summary>
        /// <param name="id">Unique Id for Policy Template</param>
        [RequiresSysAdmin]
        [HttpDelete("/api/Administrators/Export/Privileges/{id}")]
        public async Task<IActionResult> DeletePrivileges([FromRoute] int? id)
        {
            var session = await GetAdminSession();
            using var db = await GetDb();

            // A missing id gives a validation error rather than a 404.
            var privilegeTemplate = await db.PrivilegeTemplates.FilterSoftDeleted().Where(e => e.Id == id).FirstOrDefaultAsync();

            if (privilegeTemplate == null)
                return await ReturnValidationError(null, new ValidationResult("Existing template not found"));

            // The template is marked with DoSoftDelete instead of being removed from the DbSet,
            // and a successful save always answers true.
            privilegeTemplate.DoSoftDelete();

            await db.SaveChangesAsync();
            return Ok(true);
        }

        /// <summary>
        /// Resets locked out admin
        /// </summary>
        /// <param name="id">The unique identifier for the administrator</param>
        [HttpPut("/api/Administrators/{id}/ResetLockout")]
        [RequiresSysAdmin]
        public async Task<IActionResult> ResetAdminLockout(
            [FromRoute]int id
            )
            {
            var session = await GetAdminSession();
            using var db = await GetDb();
            // Credentials are loaded with the administrator; an unknown id returns a not-found
            // error naming the id.
            var admin = await db.Administrators.Include(e=>e.Credentials).FilterSoftDeleted().FirstOrDefaultAsync(e => e.Id == id);
            if (admin == null) return ReturnNotFoundError("id", id);

            // Setting LoginAttempts to 0 is the whole reset; no other field of the record is
            // changed here.
            admin.LoginAttempts = 0;

            // The activity is created on the same context before saving, so it commits in the same
            // SaveChangesAsync as the counter change.
            _adminActivityFactory.Create(db, admin, CommonActors.ActivityType.AdminLockoutReset);

            // The id is returned together with the row count that SaveChangesAsync reports.
            var result = await db.SaveChangesAsync();
            return Ok(new GenericUpdateResponse(admin.Id, result));
        }

        /// <summary>
        /// Sets or updates the administrators push token
        /// </summary>
        [HttpPut("/api/Administrators/Push")]
        public async Task<IActionResult> UpdatePushToken(
            [FromBody] RegisterPush registerPush
            )
        {
            var session = await GetAdminSession();
            using var db = await GetDb();
            // The target is always the session's own administrator; with no id parameter, one
            // admin cannot set another's token.
            var admin = await db.Administrators.Include(e=>e.Credentials).FilterSoftDeleted().FirstOrDefaultAsync(e => e.Id == session.AdministratorId);
            if (admin == null) return ReturnNotFoundError("AdministratorId", session.AdministratorId);
            // A null or empty token is rejected before anything changes; any non-empty value
            // overwrites the previous PushToken.
            if (string.IsNullOrEmpty(registerPush.Token)) return ReturnNotFoundError("Token", registerPush.Token);

            admin.PushToken = registerPush.Token;

            var result = await db.SaveChangesAsync();
            return Ok(new GenericUpdateResponse(admin.Id, result));
        }

        /// <summary>
        /// Delete the administrator
        /// </summary>
        /// <param name="id">Id of administrator</param>
        [HttpDelete("/api/Administrators/{id}")]
        [IgnoreLicenseRequestFilter]
        public async Task<ActionResult<DeleteAdministratorResponse>> DeleteAdministrator([FromRoute] int id)
        {
            using (var db = await GetDb())
            {
                var session = await GetAdminSession();

                // Self-deletion is refused by throwing rather than by returning a validation
                // result.
                if (id == session.AdministratorId)
                    throw new InvalidOperationException("You Cannot Deleted Your Own Account");

                // The lookup is limited to the session's customer and to administrators the
                // session may delete under Administrators_Delete, so an id outside those bounds
                // returns 404 instead of a permission error.
                var admin = await db.Administrators.FilterSoftDeleted().BindCustomer(session.CustomerId).FilterGlobalByPermission(session, Permissions.Delete_Administrators).Where(a => a.Id == id).FirstOrDefaultAsync();

                if (admin == null)
                    return new NotFoundObjectResult(id);

                // Only a sysadmin session may delete an administrator who is a system admin.
                if (admin.SystemAdmin && !session.IsSysAdmin)
                {
                    return await ReturnValidationError(session, new ValidationResult(Validation.AdminNotSysAdmin));
                }

                // Even then, the customer's last system admin cannot be deleted: the query counts
                // other SystemAdmin rows, so with admins 3 and 9 both system admins, deleting 3
                // passes because 9 remains.
                if (admin.SystemAdmin)
                {
                    bool otherSysAdminExists = await db.Administrators.FilterSoftDeleted().BindCustomer(session.CustomerId).AnyAsync(a => (a.Id != admin.Id && a.SystemAdmin));

                    if (!otherSysAdminExists)
                    {
                        var cannotDeleteOnlySysAdmin = new ValidationResult(Validation.AdminLastSysAdmin, new[] { "Id" });
                        return await ReturnValidationError(id, cannotDeleteOnlySysAdmin);
                    }
                }

                // The soft delete and the Delete activity are saved together in one
                // SaveChangesAsync.
                admin.DoSoftDelete();

                _adminActivityFactory.Create(db, admin, CommonActors.ActivityType.Deleted);


                await db.SaveChangesAsync();
            }

            return new OkObjectResult(new DeleteAdministratorResponse());
        }

        /// <summary>
        /// Removes the API key for a service account
        /// </summary>
        /// <param name="administratorId">optional; defaults to the administrator of the current session</param>
        [SwaggerNotDocumented]
        [HttpDelete("/api/ServiceAccounts")]
        [HttpDelete("/api/ServiceAccounts/{administratorId}")]
        [RequiresSysAdmin]
        public async Task<ActionResult<GenericDeleteResponse>> RemoveAPIKey([FromRoute] int? administratorId)
        {
            using (var db = await GetDb())
            {
                var session = await GetAdminSession();
                // With no route id the session's own administrator is used, so DELETE
                // /api/ServiceAccounts clears the caller's own key.
                var adminId = administratorId ?? session.AdministratorId;

                // The administrator is matched by id through FilterSoftDeleted, and not-found
                // echoes the route value, which is null when none was given.
                var admin = await db.Administrators.Where(a => a.Id == adminId).FilterSoftDeleted().BindCustomer(session.CustomerId).FirstOrDefaultAsync();

                if (admin == null)
                    return new NotFoundObjectResult(administratorId);

                // Key and verifier become empty arrays rather than null and the expiry is cleared;
                // the activity is logged as an Edit tagged "ServiceAccount".
                admin.ServiceAccountKey = new byte[0];
                admin.ServiceAccountValidTo = null;
                admin.ServiceAccountVerifier = new byte[0];

                _adminActivityFactory.Create(db, admin, CommonActors.ActivityType.Modified, "ServiceAccount");
                await db.SaveChangesAsync();
            }

            return new OkObjectResult(new GenericDeleteResponse());
        }

        /// <summary>
        /// Disable administrator two factor authentication
        /// </summary>
        /// <param name="id">Administrator Id</param>
        /// <param name="request">Password of the request</param>
        [HttpDelete("/api/Administrators/TFA")]
        [HttpDelete("/api/Administrators/{id}/TFA")]
        public async Task<IActionResult> RemoveTFA([FromRoute] int? id, [FromBody] RemoveTFARequest request)
        {
            var session = await GetAdminSession();
            using var db = await GetDb();

            // A route id naming another administrator needs a sysadmin session; with no id or
            // one's own id any session may proceed, so admin 4 calling /api/Administrators/9/TFA
            // is refused unless sysadmin, while /api/Administrators/4/TFA is allowed.
            if (id.HasValue && !session.IsSysAdmin && id.Value != session.AdministratorId)
            {
                var invalidPermissions = new ValidationResult(Validation.AdminNotSysAdmin);
                return await ReturnValidationError(request, invalidPermissions);
            }

            // From here id always has a value.
            if (!id.HasValue)
                id = session.AdministratorId;

            // The administrator must also belong to the session's customer; Credentials and
            // Authenticator are loaded for the password check and the clearing below.
            var admin = await db.Administrators.Include(e => e.Credentials).Include(e => e.Authenticator).FilterSoftDeleted().Where(e => e.Id == id.Value && e.CustomerId == session.CustomerId).FirstOrDefaultAsync();
            // Identity-provider (OAuth) administrators and those without a PasswordV2 are answered with
            // 404, so TFA removal only applies to password-based accounts.
            if (admin == null || admin.AuthenticationMethod == CommonActors.AuthenticationMethod.OAuth || string.IsNullOrEmpty(admin.Credentials.PasswordV2)) return NotFound();

            //administrators removing their own authenticator must confirm their password
            if (id == session.AdministratorId && CyvonixSecurityProvider.EncryptUpdate(request.Password, admin.Credentials.Salt.Value) != admin.Credentials.PasswordV2)
                return Unauthorized();

            //removing authenticator object from admin record
            if (admin.AuthenticatorId != null)
            {
                // The foreign key is nulled and the authenticator row is removed; both are
                // committed by the single SaveChangesAsync below.
                admin.AuthenticatorId = null;

                db.AdministratorAuthenticators.Remove(admin.Authenticator);
            }

            //removing totp secret & timstamp
            if (!string.IsNullOrEmpty(admin.Credentials.TOTPHash))
            {
                // Skipped when no TOTPHash is set, in which case TOTPLastTimestep is left as it
                // is.
                admin.Credentials.TOTPHash = null;
                admin.Credentials.TOTPLastTimestep = null;
            }

            // The ResetTFA activity is logged even when neither an authenticator nor a TOTP hash
            // was present.
            _adminActivityFactory.Create(db, admin, CommonActors.ActivityType.TFARemoved);

            var result = await db.SaveChangesAsync();
            return Ok(new GenericUpdateResponse(admin.Id, result));
        }

        /// <summary>
        /// Remove the token for the provided Administrator device
        /// </summary>
        [HttpDelete("/api/Administrators/Push")]
        public async Task<IActionResult> RemovePushToken()
        {
            var session = await GetAdminSession();

            using var db = await GetDb();
            // Like UpdatePushToken, this acts only on the session's own administrator; PushToken
            // becomes null rather than empty and no activity is recorded.
            var admin = await db.Administrators.Include(e => e.Credentials).FilterSoftDeleted().FirstOrDefaultAsync(e => e.Id == session.AdministratorId);
            if (admin == null) return ReturnNotFoundError("AdministratorId", session.AdministratorId);

            admin.PushToken = null;

            var result = await db.SaveChangesAsync();
            return Ok(new GenericUpdateResponse(admin.Id, result));
        }

        /// <summary>
        /// Converts a map of permission to partition id to rule into flat Privilege rows for admin,
        /// with partition key 0 meaning the rule has no partition. All grants, Deny denies, Include
        /// allows only the listed actors, Exclude denies only the listed actors, and Except grants
        /// the scope and then denies the listed actors. For example, {P: {0: All, 5: Except
        /// [11,12]}} yields GlobalAllow for P, PartitionAllow for partition 5, and ActorDeny for
        /// actors 11 and 12 in partition 5.
        /// </summary>
        private Privilege[] ParsePrivileges(Administrator admin, Dictionary<Permissions, Dictionary<int, PermissionPrivilege>> privileges)
        {
            var res = new List<Privilege>();

            foreach (var permission in privileges)
            {
                // Granting global partition for this permission
                foreach (var partitionRule in permission.Value)
                {
                    // Partition rule
                    if (partitionRule.Key == 0)
                    {
                        // For key 0 the rows carry no partition id, and Except here calls
                        // PartitionAllow without a partition rather than GlobalAllow.
                        switch (partitionRule.Value.Mode)
                        {
                            case PrivilegeMode.All:
                                res.Add(Privilege.GlobalAllow(permission.Key, admin));
                                break;
                            case PrivilegeMode.Deny:
                                res.Add(Privilege.GlobalDeny(permission.Key, admin));
                                break;
                            case PrivilegeMode.Include:
                                // An Include or Exclude rule with an empty Actors list adds no
                                // rows for that permission.
                                foreach (var actor in partitionRule.Value.Actors)
                                    res.Add(Privilege.ActorAllow(permission.Key, admin, null, actor));
                                break;
                            case PrivilegeMode.Exclude:
                                foreach (var actor in partitionRule.Value.Actors)
                                    res.Add(Privilege.ActorDeny(permission.Key, admin, null, actor));
                                break;
                            case PrivilegeMode.Except:
                            {
                                res.Add(Privilege.PartitionAllow(permission.Key, admin, null));
                                foreach (var actor in partitionRule.Value.Actors)
                                    res.Add(Privilege.ActorDeny(permission.Key, admin, null, actor));
                            }
                                break;
                        }
                    }
                    // Explicit partition
                    else
                    {
                        // Each row carries partitionRule.Key as its partition; a mode matched by
                        // neither switch adds nothing.
                        switch (partitionRule.Value.Mode)
                        {
                            case PrivilegeMode.All:
                                res.Add(Privilege.PartitionAllow(permission.Key, admin, partitionId: partitionRule.Key));
                                break;
                            case PrivilegeMode.Include:
                                foreach (var actor in partitionRule.Value.Actors)
                                    res.Add(Privilege.ActorAllow(permission.Key, admin, partitionId: partitionRule.Key, actorId: actor));
                                break;
                            case PrivilegeMode.Exclude:
                                foreach (var actor in partitionRule.Value.Actors)
                                    res.Add(Privilege.ActorDeny(permission.Key, admin, partitionId: partitionRule.Key, actorId: actor));
                                break;
                            case PrivilegeMode.Except:
                            {
                                res.Add(Privilege.PartitionAllow(permission.Key, admin, partitionId: partitionRule.Key));
                                foreach (var actor in partitionRule.Value.Actors)
                                    res.Add(Privilege.ActorDeny(permission.Key, admin, partitionId: partitionRule.Key, actorId: actor));
                            }
                                break;
                            case PrivilegeMode.Deny:
                                res.Add(Privilege.PartitionDeny(permission.Key, admin, partitionId: partitionRule.Key));
                                break;
                        }
                    }
                }
            }

            return res.ToArray();
        }

        /// <summary>
        /// Checks a requested SystemAdmin value for record before it is applied. The value may be a
        /// bool, a string that bool.Parse accepts, or null, which counts as false. Any other string
        /// makes bool.Parse throw a FormatException.
        /// </summary>
        private async Task<ValidationResult> ValidateSysAdminChange(MainDatabaseContext db, Administrator record, PropertyInfo property, object value)
        {
            var session = await GetAdminSession();
            bool newState = false;

            if (value == null)
                newState = false;
            else
                newState = value is string ? bool.Parse(value.ToString()) : (bool)value;

            // Both granting and revoking need a sysadmin session, and the error is attached to the
            // SystemAdmin member.
            if (!session.IsSysAdmin)
                return new ValidationResult(Validation.AdminNotSysAdmin, new[] { "SystemAdmin" });

            // Only revoking is checked against the last-sysadmin rule: when no other SystemAdmin
            // remains for the session's customer, demoting record is refused, while granting needs
            // no such count.
            if (!newState)
            {
                bool otherSysAdminExists = await db.Administrators.FilterSoftDeleted().BindCustomer(session.CustomerId).Where(a => a.SystemAdmin && a.Id != record.Id).AnyAsync();

                if (!otherSysAdminExists)
                    return new ValidationResult(Validation.AdminLastSysAdmin, new[] { "SystemAdmin" });
            }

            return ValidationResult.Success;
        }
    }
}
