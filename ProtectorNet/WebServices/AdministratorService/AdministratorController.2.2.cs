/*
 * Manages administrator accounts: it replaces privilege sets, changes passwords, issues and clears
 * service-account API keys, enrols TOTP and FIDO2 authenticators, resets lockouts, soft-deletes
 * administrators and removes two-factor methods. Most actions first load the caller's session,
 * then work on administrators through the management database context. Credential data goes
 * through a separate credential context, and each context is saved on its own. Many actions create
 * an activity record on the management context before SaveChangesAsync, so the record is written
 * in the same save as the change. ParsePrivileges turns the nested permission/partition request
 * into privilege rows, and the two validators check a single property value against the caller's
 * session.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Fido2NetLib;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.FeatureManagement;
using ProtectorNet;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Security;
using ProtectorNet.WebAPI;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.AdministratorService;

/// <summary>
/// Administrator and permissions management
/// </summary>
public partial class AdministratorController : SydeRo
{

#region Privileges

    /// <summary>
    /// Set all permissions for the specified administrator. Overrides any existing privileges (Admin Endpoint)
    /// </summary>
    [RequiresSysAdmin]
    [HttpPut("/api/Administrators/{Id}/Privileges")]
    public async Task<IActionResult> UpdateAdministratorPrivileges([FromRoute] int id, [FromBody] UpdateAdministratorPrivileges request)
    {
        // The session is needed only at the end, for the tenant id passed to the privilege cache
        // refresh.
        var session = await GetAdminSession();
        var db = await GetDb();
        // Soft-deleted administrators are filtered out, so updating one returns the not-found
        // error instead of changing its privileges.
        var admin = await db.Administrators
            .FilterSoftDeleted()
        .FirstOrDefaultAsync(e => e.Id == id);
        if (admin == null) return ReturnNotFoundError(nameof(id), id);
        // The delete and the insert share this transaction. If anything throws before CommitAsync,
        // the finally block disposes it uncommitted, which rolls the delete back and leaves the
        // old privileges in place.
        var transaction = db.Database.BeginTransaction();
        try
        {
            // Every existing row for this administrator is removed first, so the request fully
            // replaces the set. An empty Privileges dictionary leaves the administrator with no
            // privilege rows at all.
            await db.Privileges
                .Where(e => e.AdministratorId == id)
                .DeleteFromQueryAsync();
            var privileges = ParsePrivileges(admin, request.Privileges);

            // Setting LastUpdated marks the administrator entity as modified, so it is written in
            // the same SaveChangesAsync as the new privilege rows.
            admin.LastUpdated = _timeProvider.UtcNow();
            db.Privileges.AddRange(privileges);
            await db.SaveChangesAsync();
            await transaction.CommitAsync();
            // The cache is refreshed only after the commit, so it can never load rows that might
            // still be rolled back.
            await _privilegeCache.UpdateAdmin(session.TenantId, admin.Id);
            return Ok(new EntityResponse<Administrator>(admin));
        }
        finally
        {
            transaction?.Dispose();
        }

    }


    /// <summary>
    /// Update administrator credential. Only for admin password reset, or authenticator changes. To reset profile information use UpdateAdministrator. 
    /// </summary>
    [ServiceReturnType(typeof(ChangePasswordResponse))]
    [HttpPut("/api/Administrators/{Id}/ChangePassword")]
    [IgnoreLicenseRequestFilter]
    [WebAPI.SwaggerNotDocumented]
    public async Task<ActionResult<ChangePasswordResponse>> ChangePassword([FromRoute] int id, [FromBody] ChangePassword request)
    {
        // Password, salt and PIN live in the credential context, while the authentication method
        // is read from the management context.
        var credentialsDb = await GetCredentialDb();
        var managementDb = await GetDb();
        var session = await GetAdminSession();

        // Changing your own credential needs no extra rights. Changing another administrator's
        // credential goes through RequireSysAdmin first.
        if (id != session.AdministratorId)
        {
            await RequireSysAdmin(managementDb, session);
        }

        
        var credential = await credentialsDb.Credentials
            .FirstOrDefaultAsync(e => e.AdministratorId == id);

        if (credential == null) return NotFound();
        // ValidateChangePasswordRequest returns a ready response when the request is rejected, or
        // null to let the change go ahead.
        var validationResult =   await ValidateChangePasswordRequest(request, session, credential);

        if (validationResult != null)
        {
            return validationResult;
        }


        var admin = await managementDb.Administrators.FirstOrDefaultAsync(e => e.Id == id);
        // A new salt is drawn on every change. GetInt32(int.MaxValue) returns a value from 0 to
        // int.MaxValue - 1.
        int salt = RandomNumberGenerator.GetInt32(int.MaxValue);

        credential.Salt = salt;
        // The stored password is Encrypt(password, salt). RemoveTFA checks a password by repeating
        // this call with the stored salt and comparing, so the two must keep using the same
        // scheme.
        credential.Password = CyvonixSecurityProvider.Encrypt(request.Credentials.Password, salt);
        credential.LastChanged = DateTime.Now;

        
        // For QRPin administrators the stored PIN is cleared together with the password, so a new
        // PIN has to be set.
        if (admin!.AuthenticationMethod == AuthenticationMethod.QRPin) //force new pin
        {
            credential.PIN = null;
        }


        // Only the credential context holds changes here, so it is the only context saved.
        await credentialsDb.SaveChangesAsync();
        return new ChangePasswordResponse();
    }

#endregion

    /// <summary>
    /// Update an API key. You can also trigger a refresh of your own API key by supplying no administratorId parameter.
    /// </summary>
    [WebAPI.SwaggerNotDocumented]
    [HttpPut("/api/ServiceAccounts")]
    [HttpPut("/api/ServiceAccounts/{AdministratorId}")]
    public async Task<ActionResult<ServiceAccountResponse>> RegenerateAPIKey([FromRoute] int? administratorId)
    {
        var db = await GetDb();
        var session = await GetAdminSession();
        // A null id or the caller's own id always passes this check. Any other id requires a
        // system administrator.
        if (administratorId != null && administratorId != session.AdministratorId && !session.IsSysAdmin)
        {
            return await ReturnValidationError(administratorId, new ValidationResult(Lang.Validation.AdminNotSysAdmin));
        }

        // A missing route id means the caller's own account.
        var adminId = administratorId ?? session.AdministratorId;
        
        var admin = await db.Administrators
            .FilterSoftDeleted()
            .Where(a => a.Id == adminId)
            .FirstOrDefaultAsync();
        if (admin == null) return NotFound(administratorId);
        // The response reads admin.ServiceAccountValidTo right after this call and asserts it is
        // not null. The generator therefore has to set the expiry on this tracked entity, and
        // SaveChangesAsync below persists it.
        var key = ProtectorNet.APIKeyHelpers.APIKeyGenerator.GenerateAPIKey(admin, _timeProvider);

        // The activity is created on the same context, so it is saved together with the new key.
        _adminActivityFactory.Create(db, admin, ActivityType.AdminServiceKeyCreate, nameof(admin.ServiceAccountKey));

        await db.SaveChangesAsync();

        return Ok(new ServiceAccountResponse
        {
            ResponseKey = key,
            Expiry = admin.ServiceAccountValidTo!.Value
        });
    }


    /// <summary>
    /// Get available TOTP authenticator QRcode - secret
    /// </summary>
    [HttpGet("/api/Administrators/TOTP/Options")]
    public async Task<IActionResult> GetTOTPSecret()
    {
        var session = await GetAdminSession();
        // A secret is generated for the caller's username and returned without being stored. The
        // client sends it back to SetupTOTPTFA together with a code to enrol.
        var options = ProtectorNet.TOTPHelpers.TOTPHelper.CreateSecret(hcAppName, session.Username);
        return Ok(options);
    }


    /// <summary>
    /// Authenticates the admin using TOTP, and if its a first-time TOTP setup, stores the TOTP secret. When calling this the first time, include the TOTPSecret and Algorithm parameters as given by TOTPOptions
    /// </summary>
    [HttpPut("/api/Administrators/TOTP")]
    public async Task<IActionResult> SetupTOTPTFA([FromBody] EnrollTOTPRequest request)
    {
        var session = await GetAdminSession();
        var credentialsDb = await GetCredentialDb();
        var db = await GetDb();
        var admin = await db.Administrators
            .FirstOrDefaultAsync(e => e.Id == session.AdministratorId);


        // A missing administrator and a missing body both produce the same not-found validation
        // error.
        if (admin == null || request == null)
        {
            return await ReturnValidationError(request, new ValidationResult(Lang.Validation.NotFound));
        }

        // When the client supplies its own secret, the call ends with an empty 200. Without one,
        // it returns the freshly generated options.
        bool silentSetup = request.TOTPSecret != null;


        // A secret is created on every call for the options response; the client-supplied
        // TOTPSecret is stored only when it comes together with a code.
        ProtectorNet.TOTPHelpers.TOTPHelper.TOTPOptions totpOptions = ProtectorNet.TOTPHelpers.TOTPHelper.CreateSecret(hcAppName, admin.Username,null,request.Algorithm);
        if (!string.IsNullOrEmpty(request.TOTPCode))
        {
            // The current timestep comes from the injected time provider and is the reference for
            // checking the submitted code.
            var timestep = _timeProvider.CurrentTimestep();
            // Step 1 runs only when a secret is supplied, so Step 2 checks the code against that
            // secret. Otherwise Step 2 works with the administrator's existing TOTP state.
            if (request.TOTPSecret != null)
                AdministratorAuthHelpers.SetupAdministratorTOTPStep1(admin!, request.TOTPSecret);

            // When canContinue is false the code is rejected, and a validation error tied to the
            // submitted code is returned.
            var (canContinue, timestepDifference) = await AdministratorAuthHelpers.SetupTOTPAdministratorStep2(admin!,timestep,request.TOTPCode,credentialsDb,_timeProvider);

            if (!canContinue)
            {
                return await ReturnValidationError(request.TOTPCode, new ValidationResult(Lang.Validation.TOTPInvalidCode));
            }

        }

        // For example, a body with a secret and a valid code returns an empty 200. A body with
        // only an algorithm returns options carrying a newly generated secret.
        if (silentSetup)
            return Ok();

        return Ok(totpOptions);
    }

    /// <summary>
    /// Get the FIDO2 (WebAuthN) credential creation options for the current admin
    /// </summary>
    [HttpPost("/api/Administrators/FIDO2/Options")]
    public async Task<IActionResult> GetFIDO2Options()
    {
        var session = await GetAdminSession();
        var credentialsDb = await GetCredentialDb();
        var db = await GetDb();
        var admin = await db.Administrators.AsNoTrackingWithIdentityResolution()
            .FirstOrDefaultAsync(e => e.Id == session.AdministratorId);
        var credentialList = new List<byte[]>();
        // Existing authenticator credential ids are collected only for administrators already
        // using FIDO2. For every other method the list passed to the options stays empty.
        if (admin.AuthenticationMethod == AuthenticationMethod.FIDO2)
        {
            credentialList = await credentialsDb.Authenticators
                .Where(e => e.AdministratorId == admin.Id)
                .Select(e => e.CredentialId)
                .ToListAsync();

        }


        var options = _webAuthService.CreateWebAuthnCredentialOptions(admin, credentialList);
        // The challenge from the options is paired with a new GUID session key and the caller's
        // id. The key and the options are returned so the client can answer the challenge.
        var session1 = new FIDO2Session { Challenge = options.Challenge, SessionKey = Guid.NewGuid().ToString(), AdminId = session.AdministratorId };

        var hcsession = session1.ToHCSession();
        var response = new FIDO2SessionResponse(hcsession.AdministratorId)
        {
            SessionKey = hcsession.SessionKey,
            Options = options
        };
        return Ok(response);
    }

    /// <summary>
    /// Authenticates the admin using FIDO2 (WebAuthN)
    /// </summary>
    /// <param name="attestationResponse"></param>
    /// <param name="metadataRepo"></param>
    [HttpPost("/api/Administrators/FIDO2")]
    public async Task<IActionResult> MakeFIDO2Credential([FromBody] FIDOMake attestationResponse, [FromServices] IMetadataService metadataRepo, CancellationToken cancellationToken)
    {
        var session = await GetAdminSession();
        var credentialsDb = await GetCredentialDb();
        var db = await GetDb();

        var config = _webAuthService.CreateWebAuthnFido2Config();
        
        // A JSON round trip converts the request body into the CreateCredential type by matching
        // property names. Any property without a same-named counterpart is dropped by the
        // deserializer.
        var original = System.Text.Json.JsonSerializer.Serialize(attestationResponse);
        var parsed = System.Text.Json.JsonSerializer.Deserialize<ProtectorNet.Auth.Fido2.CreateCredential>(original);
        var response = await _webAuthService.MakeFidoCredential(config, parsed);
        

        // There are three outcomes. Success with an administrator id logs that administrator in.
        // Success without one registers the credential for the current session's administrator.
        // Any other status gives a validation error.
        if (response.AdminId != null && response.Status == Fido2NetLib.Fido2.AssertionStatus.Success)
        {
            // Commit returns the authenticated administrator and, when one exists, a session key
            // that is stored in the session further down.
            var result = await _webAuthService.Commit(response);

            _adminActivityFactory.Create(db, result.Admin, ActivityType.Login);
            await db.SaveChangesAsync();

            // The login activity is saved before the impersonation, tracking and session values
            // are updated. The session receives the public login record, the MFA-satisfied flag
            // and, optionally, the session key.
            Guid? impersonateId = await PopImpersonationProcess(result.Admin);
            await UpdateTracking(session, db, impersonateId, result.Admin);
            await session.SetValue(KEY_LOGGED_KEY, PublicSession.Convert(db, result.Admin));

            registerMFASatisfied(session);

            if (result.SessionKey != null)
                await session.SetValue(KEY_SESSION_KEY, result.SessionKey);

            return Ok(new { });
        }
        else if (response.Status == Fido2NetLib.Fido2.AssertionStatus.Success)
        {
            //not logged in, yet in registration process
            var id = response.CredentialId;
            var existingCred = await credentialsDb.Authenticators
                .Where(e => e.CredentialId == id).FirstOrDefaultAsync();

            // A credential id that is already known is not added a second time. Instead it becomes
            // the verifier on the current administrator's credential record, when that record
            // exists.
            if (existingCred != null)
            {
                var credential = await credentialsDb.Credentials
                    .FirstOrDefaultAsync(e => e.AdministratorId == session.AdministratorId);
                if (credential != null)
                {
                    credential.CredentialVerifier = id;
                }
            }
            else
            {
                //new credential
                var newCred = new AdministratorAuthenticator(response.CredentialId, session.AdministratorId);
                credentialsDb.Authenticators.Add(newCred);
                _adminActivityFactory.Create(db, session.AdministratorId, ActivityType.AdminAuthenticationFIDO2Update);
            }

            // The credential context is saved before the management context, and the two saves run
            // separately.
            await credentialsDb.SaveChangesAsync();
            await db.SaveChangesAsync();
            return Ok(new FIDO2AssertionResult() { IsVerified = true });
        }
        else
        {
            return await ReturnValidationError(attestationResponse, new ValidationResult("Invalid Response"));
        }
    }

    /// <summary>
    /// Reset an administrator session lockout. Requires SysAdmin Permissions (Admin Endpoint)
    /// </summary>
    /// <param name="id"></param>
    [HttpPut("/api/Administrators/{Id}/ResetLockout")]
    [RequiresSysAdmin]
    public async Task<IActionResult> ResetAdminLockout([FromRoute] int id)
    {
        var session = await GetAdminSession();
        var db = await GetDb();
        var admin = await db.Administrators
            .FilterSoftDeleted()
            .Include(e => e.Credentials)
            .FirstOrDefaultAsync(e => e.Id == id);

        if (admin == null) return ReturnNotFoundError(nameof(id), id);
        // Setting the attempt counter back to zero is the entire reset. The lockout record is
        // written in the same save.
        admin.LoginAttempts = 0;

        _adminActivityFactory.Create(db, admin, ActivityType.AdminLockoutReset);

        var adminId = admin.Id;
        // SaveChangesAsync returns the number of rows written, and the response reports that
        // number together with the administrator id.
        var r = await db.SaveChangesAsync();
        return Ok(new GenericUpdateResponse(adminId, r));
    }

 

    /// <summary>
    /// Soft Deletes an administrator (Admin Endpoint)
    /// </summary>
    /// <param name="id"></param>
    [HttpDelete("/api/Administrators/{Id}")]
    [IgnoreLicenseRequestFilter]
    public async Task<ActionResult<DeleteAdministratorResponse>> DeleteAdministrator([FromRoute] int id)
    {
        var db = await GetDb();
        var session = await GetAdminSession();
        //this method filters out partitions where the admin does not have delete perm


        if (id == session.AdministratorId)
            throw new InvalidOperationException("You Cannot Deleted Your Own Account");

        // The target must be not deleted, belong to the caller's customer and be covered by the
        // caller's DisableAdmin permission. If any of these filters excludes it, the result is
        // 404.
        var admin = await db.Administrators
            .FilterSoftDeleted()
            .BindCustomer(session.CustomerId)
            .FilterGlobalByPermission(session,Permissions.DisableAdmin)
            .Where(a => a.Id == id).FirstOrDefaultAsync();
        if (admin == null) return NotFound(id);
        // Only a system administrator may delete another system administrator.
        if (admin.SystemAdmin && !session.IsSysAdmin)
            return await ReturnValidationError(session,
                new ValidationResult(Lang.Validation.AdminNotSysAdmin));


        // At least one system administrator must remain for the customer. For example, with system
        // administrators 5 and 9, deleting 5 succeeds because 9 remains. Deleting 9 afterwards
        // fails with AdminLastSysAdmin, because 5 is now excluded as soft-deleted.
        if (admin.SystemAdmin)
        {
            var otherSysAdminExists = await db.Administrators
                .FilterSoftDeleted()
                .BindCustomer(session.CustomerId)
                .AnyAsync(a => a.Id != admin.Id && a.SystemAdmin == true);

            if (!otherSysAdminExists)
                return await ReturnValidationError(id,
                    new ValidationResult(Lang.Validation.AdminLastSysAdmin, new[] {nameof(Administrator.Id)}));
        }

        // The row is marked rather than removed, so queries that use FilterSoftDeleted stop
        // returning it.
        admin.DoSoftDelete();
        _adminActivityFactory.Create(db, admin, ActivityType.AdminRemove);

        await db.SaveChangesAsync();
        return Ok(new DeleteAdministratorResponse());
    }


    /// <summary>
    /// Soft Deletes an administrator service key (Admin Endpoint)
    /// </summary>
    /// <param name="administratorId"></param>
    [WebAPI.SwaggerNotDocumented]
    [HttpDelete("/api/ServiceAccounts")]
    [HttpDelete("/api/ServiceAccounts/{AdministratorId}")]
    public async Task<ActionResult<GenericDeleteResponse>> RemoveAPIKey([FromRoute] int? administratorId)
    {
        var db = await GetDb();
        var session = await GetAdminSession();

        // This is the same rule as in RegenerateAPIKey: a null id or your own id passes, and any
        // other id requires a system administrator.
        if (administratorId != null && administratorId != session.AdministratorId && !session.IsSysAdmin)
        {
            return await ReturnValidationError(administratorId, new ValidationResult(Lang.Validation.AdminNotSysAdmin));
        }

        var adminId = administratorId ?? session.AdministratorId;

        // BindCustomer limits the lookup to the caller's customer, so an id belonging to another
        // customer returns 404.
        var admin = await db.Administrators.FilterSoftDeleted()
            .Where(a => a.Id == adminId)
            .BindCustomer(session.CustomerId)
            .FirstOrDefaultAsync();
        if (admin == null) return NotFound(administratorId);
        // Key and verifier are set to empty arrays and the expiry to null. RegenerateAPIKey sets
        // new values for all of them again.
        admin.ServiceAccountKey = Array.Empty<byte>();
        admin.ServiceAccountValidTo = null;
        admin.ServiceAccountVerifier = Array.Empty<byte>();
        
        _adminActivityFactory.Create(db, admin, ActivityType.AdminServiceKeyRemove, "ServiceAccount");


        var r = await db.SaveChangesAsync();

        return Ok(new GenericDeleteResponse());
    }


    /// <summary>
    /// Remove one or all authentication methods from an administrator account
    /// </summary>
    [HttpDelete("/api/Administrators/TFA")]
    [HttpDelete("/api/Administrators/{Id}/TFA")]
    public async Task<IActionResult> RemoveTFA([FromRoute] int? id, [FromBody] RemoveTFARequest request)
    {

        var session = await GetAdminSession();
        var db = await GetDb();
        // A caller may target their own id freely, while another id requires a system
        // administrator. A missing id means the caller.
        if (id != null && !session.IsSysAdmin && id != session.AdministratorId) return await ReturnValidationError(request, new ValidationResult(Lang.Validation.AdminNotSysAdmin));
        if (id == null) id = session.AdministratorId;

        // Matching CustomerId keeps the lookup within the caller's customer. Credentials and
        // Authenticator are loaded because both are cleared below.
        var admin = await db.Administrators
            .Include(e => e.Credentials)
            .Include(e => e.Authenticator)
            .FilterSoftDeleted()
            .FirstOrDefaultAsync(e => e.Id == id && e.CustomerId == session.CustomerId);


        // QRPin administrators and accounts without a stored password get 404, so this removal is
        // only offered to password-based accounts.
        if (admin == null || admin.AuthenticationMethod == AuthenticationMethod.QRPin || string.IsNullOrEmpty(admin.Credentials.Password))
            return NotFound();

        // The password is confirmed only when callers remove their own methods, by repeating
        // ChangePassword's Encrypt with the stored salt. A system administrator acting on someone
        // else skips this check.
        if (id == session.AdministratorId && CyvonixSecurityProvider.Encrypt(request.Password, admin.Credentials.Salt!.Value) != admin.Credentials.Password)
            return Unauthorized();

        // The FIDO2 link on the administrator is cleared, and the authenticator row itself is
        // removed.
        if (admin.AuthenticatorId != null)
        {
            admin.AuthenticatorId = null;
            db.AdministratorAuthenticators.Remove(admin.Authenticator!);
        }

        // The TOTP secret and the last used timestep are cleared together, so a later enrolment
        // does not start from an old timestep.
        if (!string.IsNullOrEmpty(admin.Credentials.TOTPHash))
        {
            admin.Credentials.TOTPHash = null;
            admin.Credentials.TOTPLastTimestep = null;
        }


        _adminActivityFactory.Create(db, admin, ActivityType.AdminAuthenticationMethodRemove);

        var adminId = admin.Id;
        var r = await db.SaveChangesAsync();
        return Ok(new GenericUpdateResponse(adminId, r));
    }

    #region Validations


    /// <summary>
    /// The dictionary is keyed by permission and then by partition id, where key 0 means the global
    /// scope and is passed on as a null partition. For example, {DisableAdmin: {0: All, 7: Except
    /// [3, 4]}} gives GlobalAllow, then PartitionAllow for 7, then ActorDeny for actors 3 and 4 in
    /// 7.
    /// </summary>
    private ProtectorNet.Db.Privilege[] ParsePrivileges(Administrator admin, Dictionary<Permissions, Dictionary<int, PermissionPrivilege?>> privileges)
    {
        /*
            If there is no entity for a specific pertntition, we dont need to use 'all' or 'exclude' values at all since this is the default
         */
        var result = new List<Privilege>();
        foreach (var permissionSet in privileges)
        {
            foreach (var privilege in permissionSet.Value)
            {
                if (privilege.Key == 0)
                {
                    // A null privilege value throws here. A mode that no case handles adds no
                    // rows.
                    switch (privilege.Value!.Mode)
                    {
                        case PrivilegeMode.All:
                            result.Add(Privilege.GlobalAllow(permissionSet.Key, admin));
                            break;
                        case PrivilegeMode.Deny:
                            result.Add(Privilege.GlobalDeny(permissionSet.Key, admin));
                            break;
                        case PrivilegeMode.Include:
                            foreach (var actor in privilege.Value.Actors)
                                result.Add(Privilege.ActorAllow(permissionSet.Key, admin,null, actor));
                            break;
                        case PrivilegeMode.Exclude:
                            foreach (var actor in privilege.Value.Actors)
                                result.Add(Privilege.ActorDeny(permissionSet.Key, admin,null, actor));
                            break;
                        case PrivilegeMode.Except:
                            // At global scope, Except means a null-partition allow followed by a
                            // deny for each listed actor.
                            result.Add(Privilege.PartitionAllow(permissionSet.Key, admin,null));
                            foreach (var actor in privilege.Value.Actors)
                                result.Add(Privilege.ActorDeny(permissionSet.Key, admin, null, actor));
                            break;

                    }
                }
                else
                {
                    // At partition scope, All and Deny produce a single row for the whole
                    // partition, while Include and Exclude produce one row per listed actor.
                    switch (privilege.Value!.Mode)
                    {
                        case PrivilegeMode.All:
                            result.Add(Privilege.PartitionAllow(permissionSet.Key, admin,privilege.Key));
                            break;
                        case PrivilegeMode.Include:
                            foreach (var actor in privilege.Value.Actors)
                                result.Add(Privilege.ActorAllow(permissionSet.Key, admin, privilege.Key, actor));
                            break;
                        case PrivilegeMode.Exclude:
                            foreach (var actor in privilege.Value.Actors)
                                result.Add(Privilege.ActorDeny(permissionSet.Key, admin, privilege.Key, actor));
                            break;
                        case PrivilegeMode.Except:
                            result.Add(Privilege.PartitionAllow(permissionSet.Key, admin, privilege.Key));
                            foreach (var actor in privilege.Value.Actors)
                                result.Add(Privilege.ActorDeny(permissionSet.Key, admin, privilege.Key, actor));
                            break;
                        case PrivilegeMode.Deny:
                            result.Add(Privilege.PartitionDeny(permissionSet.Key, admin, privilege.Key));
                            break;
                    }
                }
            }
        }

        return result.ToArray();
    }


    /// <summary>
    /// The value arrives either as a string, parsed with bool.Parse (which throws on text other
    /// than true or false), or as a boxed bool. Null counts as false. Turning the flag on only
    /// requires the caller to be a system administrator.
    /// </summary>
    private async Task<ValidationResult?> ValidateSysAdminChange(MainDatabaseContext db, Administrator record, PropertyInfo property, object? value)
    {
        var session = await GetAdminSession();
        var newState = false;
        //ugly way to type check, but no other option
        if (value == null) newState = false;
        else newState = value.GetType() == typeof(string) ? bool.Parse(value.ToString()) : (bool)value;

        /* system administrator can only be changed by a system administrator
                 */
        if (!session.IsSysAdmin)
            return new ValidationResult(Lang.Validation.AdminNotSysAdmin, new[] { nameof(Administrator.SystemAdmin) });

        /*
                 * we check here whether the sysadmin removal will remove the last sysadmin.
                 */
        if (!newState)
        {
            // Another non-deleted system administrator of the same customer, other than this
            // record, must exist before the flag can be turned off.
            var otherSysAdminExists = await db.Administrators.FilterSoftDeleted()
            .BindCustomer(session.CustomerId)
                .AnyAsync(a => a.SystemAdmin == true && a.Id != record.Id);
            if (!otherSysAdminExists)
                return new ValidationResult(Lang.Validation.AdminLastSysAdmin, new[] { nameof(Administrator.SystemAdmin) });

        }

        return ValidationResult.Success;
    }

    private Task<ValidationResult?> ValidateIpWhitelist(MainDatabaseContext db, Administrator admin, PropertyInfo property, object? value)
    {
        // The whitelist is one pipe-separated string, and a null or empty value is accepted.
        var str = value?.ToString();
        if (string.IsNullOrEmpty(str)) return Task.FromResult((ValidationResult?) ValidationResult.Success);
        var entries = str.Split('|');


        foreach (var entry in entries)
        {
            IPAddress? parsed;
            if (
                !entry.EndsWith("*", StringComparison.CurrentCultureIgnoreCase) &&
                !IPAddress.TryParse(entry, out parsed))
                return Task.FromResult((ValidationResult?)new ValidationResult("Invalid IP given in whitelist: " + entry));
        }

        return Task.FromResult((ValidationResult?) ValidationResult.Success);
    }
    
#endregion
    }
