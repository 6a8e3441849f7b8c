/*
 * Serves the administrator API: paged search, listing by one permission, lookup of one
 * administrator with a permission summary, raw privilege lists, the partitions and permissions
 * open to the caller, authentication options, creation, API key generation and partial update.
 * Each action gets the admin session and a tenant database context, then narrows its queries by
 * the caller's rights. The listing and lookup actions hide system administrators from callers who
 * are not system admins. Privileges belong either directly to an administrator or to a security
 * group the administrator is in, and several actions merge both sources. Create and update save
 * only when Validate passes and otherwise return LastValidationResults.
 */
using LinqKit.Extensions;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Auth.Abstract.Config;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using ProtectorNet.ModelBinder;
using ProtectorNet.WebAPI.Common.DTOs;
using static ProtectorNet.ACE.Core;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.CommonActors;
using ProtectorNet.DateHelpers;
using ProtectorNet.Email;
using ProtectorNet.EmailConfig;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.APIKeyHelpers;
using ProtectorNet.WebAPI;

using static ProtectorNet.WebAPI.AdminSessionExtensions;

namespace ProtectorNet.WebServices.AdministratorService;

[Authorize(AuthenticationSchemes = "Cookies,apikey")]
[ServiceDescription("Administrators Service", "Manage administrators and permissions")]
public partial class AdministratorController:SydeRo
{
    private readonly ILinkingCachedDataManager _linkingCachedDataManager;
    /// <summary>
    /// _timeProvider supplies the UTC time for LastUpdated and is passed into the credential and
    /// API key builders. _permissionManager supplies the permission catalogue and its include map.
    /// </summary>
    private readonly ITimeProvider _timeProvider;private readonly IPermissionManager _permissionManager;
    private readonly ITenantFidoProvider _fidoProvider;
    private readonly IAuthConfigManager _authConfigManager;
    private readonly IEmailConfigManager _emailConfigManager;
    private readonly IVendorFeatures _vendorFeatures;

    /// <summary>
    /// Five of the dependencies go to SydeRo. The other seven are kept in the readonly fields
    /// above.
    /// </summary>
    public AdministratorController(ITimeProvider timeProvider,
        IMultiTenantConfigurationManager multiTenantConfigurationManager, 
        IPermissionManager permissionManager,
        ITenantDatabaseLocator dbLocator,
        ILinkingCachedDataManager linkingCachedDataManager,
        ILinkingManager linkingManager,
        IAdminActivityFactory adminActivityFactory,
        IPrivilegeCache privilegeCache,
        ITenantFidoProvider fidoProvider,
        IAuthConfigManager authConfigManager,
        IEmailConfigManager emailConfigManager,
        IVendorFeatures vendorFeatures) 
        : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
    {
        _linkingCachedDataManager   = linkingCachedDataManager;
        _timeProvider               = timeProvider;
        _permissionManager          = permissionManager;
        _fidoProvider               = fidoProvider;
        _authConfigManager          = authConfigManager;
        _emailConfigManager         = emailConfigManager;
        _vendorFeatures             = vendorFeatures;
    }

    [RequiresAccessToAnyPartition(Permissions.AdministratorList)]
    [HttpGet("/api/Administrators")]
    public async Task<ActionResult<GenericPagedResponse<Administrator>>> QueryAdministrators([FromQuery] QueryAdministrators request)
    {
        HCCustomSession session = await GetAdminSession();
        MainDatabaseContext  db = await GetDb();

        IQueryable<Administrator> query = db.Administrators;
        if (!string.IsNullOrWhiteSpace(request.UsernameEmail))
        {
            // The term is trimmed, lower-cased and wrapped in % wildcards. For example, " Ann "
            // becomes "%ann%" and matches any user name or email containing "ann", because both
            // columns are lower-cased too.
            string search = $"%{request.UsernameEmail!.Trim().ToLower()}%";
            query = query.Where(a => EF.Functions.Like(a.UserName.ToLower(),   search) || 
                                     EF.Functions.Like(a.EmailAddress.ToLower(), search));
        }

        Administrator? sessionAdmin = await GetAdminInfo();
        // A caller who is not a system admin gets only non-system-admin rows.
        if (sessionAdmin!.SystemAdmin == false)
        {
            query = query.Where(a => a.SystemAdmin == false);
        }

        // PaginateWithPermissions receives the AdministratorList permission, the page values and
        // the id selector a => a.Id, so the permission check and the paging are both done there.
        return await query.PaginateWithPermissions((IAdminSession)session, Permissions.AdministratorList, request.Page, request.Limit, a => a.Id);
    }

    [HttpGet("/api/Administrators/ByPrivilege/{Permission}")]
    public async Task<ActionResult<GenericPagedResponse<LimitedAdmin>>> QueryAdministratorsByPrivilege([FromRoute] Permissions? permission, [FromQuery] GenericPagedRequest<Administrator> request, [FromQuery] int? partitionId)
    {
        // A missing permission throws instead of returning a validation result.
        if (permission == null) throw new InvalidOperationException("Permission Parameter Required");
        HCCustomSession session = await GetAdminSession();
        MainDatabaseContext db = await GetDb();
        // AsEnumerable makes the rest of this chain run in memory, so every administrator row is
        // loaded before the SystemAdmin filter and the id projection run.
        IEnumerable<Administrator> admins = db.Administrators.AsEnumerable();

        if (session.IsSysAdmin==false)
        {            
             admins = admins.Where(a => a.SystemAdmin == false);
        }
        // adminIds is the candidate set, and the database queries below use it in their Contains
        // checks.
        List<int> adminIds = admins.Select(a => a.Id).ToList();

        // This keeps privilege rows for the requested permission, limited to partitionId when one
        // is given. Each row must belong either directly to a candidate or to a security group
        // with at least one candidate member. UniqueFilteredPrivileges then produces the rows
        // checked next.
        IEnumerable<Privilege> privileges = await AdminSession.UniqueFilteredPrivileges(db.Privileges.Where(a => 
            (!partitionId.HasValue || a.PartitionId == partitionId) &&
            ((a.AdministratorId.HasValue && adminIds.Contains(a.AdministratorId.Value)) ||
             (a.SecurityGroupId.HasValue && db.SecurityGroupAdministrators.Where(b => b.SecurityGroupId == a.SecurityGroupId && adminIds.Contains(b.AdministratorId)).Any())) &&
             a.PermissionId == permission.ToString()));
            
        // Only allowing rows count. A direct row adds its administrator id, and a group row adds
        // every candidate member of that group through its own query. An administrator reached by
        // two groups appears twice, which the Contains check below does not mind.
        IEnumerable<int> allowedIds = privileges.Where(a => a.Allow.Value).SelectMany(a => a.AdministratorId.HasValue
            ? new[] { a.AdministratorId.Value }
            : db.SecurityGroupAdministrators.Where(b => b.SecurityGroupId == a.SecurityGroupId && adminIds.Contains(b.AdministratorId)).Select(b => b.AdministratorId).ToArray()).ToList();

        // The result is rebuilt from the Administrators set by id, so the SystemAdmin filter above
        // still holds because allowedIds contains only candidates.
        IQueryable<Administrator> result = db.Administrators.Where(a => allowedIds.Contains(a.Id));
        
        // The total is counted over all matching rows before sorting and is passed with the
        // request to GenericPagedResponse.
        int total = result.Count();

        // Only LastUpdated and UserName are recognised sort fields, compared without case. Any
        // other SortField leaves the order unchanged.
        if (!string.IsNullOrWhiteSpace(request.SortField))
        {
            if (string.Equals(request.SortField, nameof(Administrator.LastUpdated), StringComparison.OrdinalIgnoreCase))
            {
                result = request.SortDirection == SortDirection.Ascending
                    ? result.OrderBy(a => a.LastUpdated)
                    : result.OrderByDescending(a => a.LastUpdated);
            }

            else if (string.Equals(request.SortField, nameof(Administrator.UserName), StringComparison.OrdinalIgnoreCase))
            {
                result = request.SortDirection == SortDirection.Ascending
                    ? result.OrderBy(a => a.UserName)
                    : result.OrderByDescending(a => a.UserName);
            }
        }

        // The LimitedAdmin projection exposes only id, user name and email address.
        return new GenericPagedResponse<LimitedAdmin>(result.Select(a => new LimitedAdmin(){Id = a.Id, UserName = a.UserName, EmailAddress = a.EmailAddress}), total, request);
    }
    

    [HttpGet("/api/Administrators/{Id}")]
    public async Task<ActionResult<FindAdministratorResponse>> FindAdministrator([FromRoute] int id)
    {
        Administrator?          sessionAdmin = await GetAdminInfo();
        // The session comes from the administrator info, which is also used for the SystemAdmin
        // check below.
        HCCustomSession         session      = sessionAdmin!.GetAdminSession();
        MainDatabaseContext     db           = await GetDb();

        IQueryable<Administrator> partialQuery = db.Administrators.Where(a => a.Id == id);
        // For a caller who is not a system admin, a system-admin target drops out here and the
        // action answers 404.
        if (sessionAdmin.SystemAdmin == false)
        {
            partialQuery = partialQuery.Where(a => a.SystemAdmin == false);
        }

        // The AdministratorFind permission check also produces 404 when it fails, so a forbidden
        // record looks the same as a missing one.
        Administrator?          record  = await partialQuery.FilterByPermission<Administrator>(session, Permissions.AdministratorFind).FirstOrDefaultAsync();
        if (record  == null)
        {
            return StatusCode(404);
        }
        
        // Memberships in deleted security groups are dropped, so their privileges are left out
        // below.
        List<int> securityGroupIds = await db.Administrators.Where(a => a.Id == id).SelectMany(a => a.SecurityGroups)
            .Where(a=>a.SecurityGroup.DeletedOn == null)
            .Select(a=>a.SecurityGroupId).ToListAsync();

        // Privileges from every partition are loaded, both direct ones and those inherited from
        // groups.
        IEnumerable<Privilege> privileges = await db.Privileges.Where(a => a.AdministratorId == id || (a.SecurityGroupId.HasValue && securityGroupIds.Contains(a.SecurityGroupId.Value))).ToListAsync();
        // restricted holds denied permission ids and granted holds allowed ones. The same id can
        // be in both when two sources disagree.
        string[]               restricted = privileges.Where(a => a.Allow!.Value == false).Select(a => a.PermissionId).ToArray();
        string[]               granted    = privileges.Where(a => a.Allow!.Value).Select(a => a.PermissionId).ToArray();
        // Each entry of GetPermissionsIncludes maps a permission to a set of permission ids.
        // AllowInclusive is set when any id in that set is granted, and DenyInclusive when any is
        // denied. For example, a key covering X and Y, with X granted and Y denied, gets both
        // flags. PartitionId -1 and Allow false are fixed for every entry.
        BulkPrivilegeChange[]  result     = _permissionManager.GetPermissionsIncludes().Select(d => new BulkPrivilegeChange
        {
            PartitionId         = -1,
            AdministratorId     = id,
            PermissionId        = d.Key,
            Allow               = false,
            AllowInclusive      = d.Value.Intersect(granted).Any(),
            DenyInclusive       = d.Value.Intersect(restricted).Any(),
        }).ToArray();

        return new FindAdministratorResponse(record, result);
    }

    [HttpGet("/api/Administrators/{Id}/Privileges")]
    public async Task<ActionResult<FindAdministratorPrivilegesResponse>> FindAdministratorPrivileges([FromRoute] int id, [FromQuery] bool includeGroups = false)
    {
        HCCustomSession     session          = await GetAdminSession();
        MainDatabaseContext db               = await GetDb();
        
        // Only a system admin may read another administrator's privileges. Anyone else gets 401
        // unless the id is their own.
        if (!session.IsSysAdmin && id != session.AdministratorId)
        {
            return Unauthorized();
        }
        
        List<int>           securityGroups   = new List<int>();
        // Without includeGroups the list stays empty, so the group branch of the privilege query
        // below matches nothing.
        if (includeGroups)
        {
            // This lookup is bound to the caller's customer and skips deleted administrators and
            // deleted groups. The direct-privilege branch below filters only by id.
            securityGroups = await    db.Administrators
                                        .BindCustomer(session.CustomerId)
                                        .FilterSoftDeleted()
                                        .Where(e=>e.Id==id)
                                        .SelectMany(e=>e.SecurityGroups)
                                        .Where(e=>e.SecurityGroup.DeletedOn==null)
                                        .Select(e=>e.SecurityGroupId)
                                        .ToListAsync();
        }

        // Rows are sorted by Priority descending, and the loop keeps that order, so each
        // permission's list begins with its highest-priority entry.
        List<Privilege>     privileges       = await db.Privileges.Where(e => (e.AdministratorId.HasValue && e.AdministratorId == id) || 
                                                      (e.SecurityGroupId.HasValue && securityGroups.Contains(e.SecurityGroupId.Value)))
                                                      .OrderByDescending(e => e.Priority).ToListAsync();
        Dictionary<Permissions, List<PrivilegeInfo>> privilegeResult = new Dictionary<Permissions, List<PrivilegeInfo>>();


        foreach (Privilege privilege in privileges)
        {
            // Permission ids that do not parse as a Permissions value are skipped.
            if (!Enum.TryParse(privilege.PermissionId, out Permissions permission))
            {
                continue;
            }

            // The first row for a permission creates its list, and later rows append to the same
            // list.
            if (privilegeResult.TryGetValue(permission, out List<PrivilegeInfo>? privList) == false)
            {
                privList = new List<PrivilegeInfo>();
                privilegeResult.Add(permission, privList);
            }
            privList.Add(new PrivilegeInfo()
            {
                Allow           = privilege.Allow,
                ActorId         = privilege.ActorId,
                PartitionId     = privilege.PartitionId,
                SecurityGroupId = privilege.SecurityGroupId
            });
        }
        
        return new FindAdministratorPrivilegesResponse()
        {
            Privileges = privilegeResult
        };

    }

    [ServiceReturnType(typeof(AvailablePartitionsResponse))]
    [HttpGet("/api/Administrators/AvailablePartitions")]
    public async Task<ActionResult<AvailablePartitionsResponse>> QueryAvailablePartitions()
    {
        MainDatabaseContext      db      = await GetDb();
        HCCustomSession          session = await GetAdminSession();

        // Only partitions of the caller's customer where the caller holds AdministratorCreate and
        // that are not deleted are returned, as an id-to-name map.
        Dictionary<int, string> partitions = await db.Partitions
                                                     .BindCustomer(session.CustomerId)
                                                     .FilterPartitionByPermission(session, Permissions.AdministratorCreate)
                                                     .FilterSoftDeleted()
                                                     .ToDictionaryAsync(a => a.Id, a => a.Name);
        return new OkObjectResult(new AvailablePartitionsResponse(partitions));
    }

    [ServiceReturnType(typeof(AvailablePermissionsResponse))]
    [HttpGet("/api/Administrators/AvailablePermissions")]
    public ActionResult<AvailablePermissionsResponse> QueryAvailablePermissions()
    {
        // The full catalogue is returned without any session filtering.
        return new AvailablePermissionsResponse()
        {
            Permissions = _permissionManager.GetPermissions().Values.ToList()
        };
    }

    [HttpGet("/api/Keep-Alive")]
    [HttpPost("/api/Keep-Alive")]
    [HttpPut("/api/Keep-Alive")]
    public object? KeepAlive(KeepAliveRequest request)
    {
        // A null request gives a response with a null Echo.
        return new KeepAliveResponse(){ Echo = request?.Echo};
    }

    [HttpGet("/api/Administrators/AuthOptions")]
    public async Task<IActionResult> QueryAuthOptions()
    {
        HCCustomSession? session = await GetAdminSession();
        HCCustomSession? AdminSession = await GetAdminSession();

        // The tenant id for the lookup comes from the session.
        AuthOptions? authOptions = await _authConfigManager.GetAuthOptions(AdminSession.TenantId);
        // The flags are changed on a clone. Both insecure-password options are then forced off, so
        // the response never reports them as enabled.
        AuthOptions result = (AuthOptions)authOptions.Clone();
        result.AllowInsecurePassword = false;
        result.AllowOveridePasswordBypass = false;
        EmailOptions? emailOptions = _emailConfigManager.TenantOptions(session.TenantId);

        // CloudAuthServers is filled from the tenant's email TrustedDomains.
        result.CloudAuthServers = emailOptions.TrustedDomains.ToList();
        FIDOOptions fidoOptions = _fidoProvider.GetOptions();
        result.RelyingPartyId = fidoOptions.RelyingPartyId;
        // The nullable flag becomes 1 only when it is true. False and null both give 0.
        result.PartnerWebAuthnEnabled = fidoOptions.EnablePartnerAppLoginNumbers == true ? 1 : 0;

        return Ok(result);
    }

    [ServiceReturnType(typeof(AddAdministratorResponse))]
    [HttpPost("/api/Administrators")]
    public async Task<ActionResult<AddAdministratorResponse>> AddAdministrator([FromBody] AddAdministrator request)
    {
        HCCustomSession             session  = await GetAdminSession();
        MainDatabaseContext         db       = await GetDb();
        // A clash on either the email address or the user name blocks creation. The query has no
        // soft-delete filter, so deleted administrators count as well.
        Administrator?              existing = await db.Administrators.Where(a => a.EmailAddress == request.EmailAddress || a.UserName == request.UserName).FirstOrDefaultAsync();
        // A missing method becomes 0, and the branch below treats 0 like Local.
        AuthenticationMethod        authType = request.AuthenticationMethod ?? 0;
        List<ValidationResult>      results  = new List<ValidationResult>();
        Credential?                 cred     = null;
        string                      invite   = "";
        
        if (existing != null)
        {
            return await ReturnValidationError(request, new ValidationResult(Validation.AdminDuplicate));
        }
        
        if (authType == AuthenticationMethod.Ldap && session.LdapConfigured == false)
        {
            return await ReturnValidationError(request, new ValidationResult(Validation.LdapNotConfigured));
        }

        if (request.SystemAdmin == true && session.IsSysAdmin == false)
        {
            return await ReturnValidationError(request, new ValidationResult(Validation.NeedSysAdminToCreateSysAdmin));
        }

        // Complexity is checked only for a supplied password: at least 4 characters, with digits,
        // special characters and upper case all optional.
        if (request.Password != null)
        {
            PasswordRequirement requirement = new PasswordRequirement()
            {
                MinimumCharacters = 4,
                RequiredDigits = PasswordRequirementOption.Optional,
                RequiredSpecialCharacters = PasswordRequirementOption.Optional,
                RequiredUpperCaseLetters = PasswordRequirementOption.Optional
            };
            results = SecurityValidators.ValidatePasswordComplexity("Password", requirement, request.Password, results);
            if(results.Count > 0)
                return await ReturnValidationError(request, results.ToArray());
        }
        // The new administrator and its Added activity are queued on the context, but nothing is
        // written until Validate passes.
        Administrator? admin = BuildAdministratorObject(request);

        await db.Administrators.AddAsync(admin);
        _adminActivityFactory.Create(db, admin, ActivityType.Added);
        
        if (authType == AuthenticationMethod.Local || authType == 0)
        {
            // The login row is matched by email address and tenant, and it may be null.
            login logged = await db.logins.Where(e => e.UserName == request.EmailAddress && e.TenantId == session.TenantId).FirstOrDefaultAsync();
            // Without a password an email OTP credential is built. Its address is OTPEmailAddress,
            // or EmailAddress when that is missing, if Email is true, and OTPAddress otherwise.
            if(request.Password == null)
            {
                cred = CredentialsHelper.BuildPasswordCredential(admin, request.CreatedBy, request.Email ? request.OTPEmailAddress ?? request.EmailAddress : request.OTPAddress!, OTPType.Email, db, _timeProvider, logged, default, true, null, _adminActivityFactory);
                // The invite path combines the tenant id, the credential's pin code and its shared
                // key, and is returned in the response.
                invite = $"tenant/{session.TenantId}/{cred.PinCode}/{cred.PBKDF2SharedKey}";

                if (request.Email)
                {
                    // The tenant's login cache is cleared when the invite goes out by email.
                    _linkingCachedDataManager.Triggers.ClearAllLogin(session.TenantId);
                }
            }
            else
            {
                
                cred = CredentialsHelper.BuildPasswordCredential(admin, request.CreatedBy, request.Password, db, _authConfigManager, _timeProvider, logged, default, _adminActivityFactory);
            }
            
            // If the builder kept the requested creator, it is replaced by the session's
            // administrator id.
            if(cred.CreatedBy == request.CreatedBy)
                cred.CreatedBy = (int?) session.AdministratorId;
            admin.Credentials = new List<Credential>() { cred };
        }
        
        if (Validate(admin))
        {
            int changeCount =  await db.SaveChangesAsync();
            return new AddAdministratorResponse()
            {
                Changes = changeCount,
                Id = admin.Id,
                Invite = invite
            };
        }
        return await ReturnValidationError(request, LastValidationResults.ToArray());
    }
    
    [SwaggerNotDocumented()]
    [HttpPost("/api/ServiceAccounts")]
    [HttpPost("/api/ServiceAccounts/{AdministratorId}")]
    public async Task<ActionResult<ServiceAccountResponse>> GenerateAPIKey([FromRoute] int? administratorId)
    {
        MainDatabaseContext         db          = await GetDb();
        HCCustomSession             session     = await GetAdminSession();
        
        // Generating a key for another administrator requires a system admin. A caller may always
        // generate one for themselves.
        if (administratorId.HasValue && administratorId != session.AdministratorId && !session.IsSysAdmin)
        {
            return (ActionResult<ServiceAccountResponse>) await ReturnValidationError(administratorId, new ValidationResult(Validation.AdminNotSysAdmin));
        }

        // With no route id, the key is made for the caller.
        int                         adminId = administratorId ?? session.AdministratorId;
        Administrator?              admin   = await db.Administrators.Where(a => a.Id == adminId).FilterSoftDeleted().FirstOrDefaultAsync();
        if (admin == null)
        {
            // The not-found body is the requested id, which is null when no id was given in the
            // route.
            return (ActionResult<ServiceAccountResponse>)new NotFoundObjectResult(administratorId);    
        }

        string result = APIKeyGenerator.GenerateAPIKey(admin, _timeProvider, 12);

        _adminActivityFactory.Create(db, admin, ActivityType.Added, new[] { "ServiceAccount" });
        await db.SaveChangesAsync();

        // Expiry is read from ServiceAccountValidTo after GenerateAPIKey has run.
        return (ActionResult<ServiceAccountResponse>)new OkObjectResult(
            new ServiceAccountResponse
            {
                ResponseKey = result, 
                Expiry = admin.ServiceAccountValidTo!.Value
            }
        );
    }

    [ServiceReturnType(typeof(UpdateAdministratorResponse))]
    [HttpPut("/api/Administrators/{Id}")]
    public async Task<ActionResult<UpdateAdministratorResponse>> UpdateAdministrator([FromRoute] int id, [FromBody] UpdateAdministrator request)
    {
        MainDatabaseContext         db          = await GetDb();
        HCCustomSession             session     = await GetAdminSession();
        // The target must belong to the caller's customer, pass the Edit_Administrators check and
        // not be deleted. Its credentials are loaded with it.
        Administrator?              result      = await db.Administrators
            .Include(e=>e.Credentials)
            .BindCustomer(session.CustomerId)
            .FilterGlobalByPermission(session, Permissions.Edit_Administrators)
            .FilterSoftDeleted()
            .FirstOrDefaultAsync(e => e.Id == id);

        if (result == null)
        {
            // A target that is missing or filtered out throws instead of returning 404.
            throw new InvalidOperationException("Administrator Not Found");
        }

        // SystemAdmin, PasswordNeverExpires and InclusivePermissionAdd may be changed only by a
        // system admin. Each is refused with its own field name.
        if (request.Properties.Where(a => a.Name == nameof(result.SystemAdmin)).Any() && session.IsSysAdmin == false)
        {
            return await ReturnValidationError(request, new ValidationResult(Validation.AdminNotSysAdmin, new List<string>() { nameof(result.SystemAdmin) }));            
        }
        
        if (request.Properties.Where(a => a.Name == nameof(result.PasswordNeverExpires)).Any() && session.IsSysAdmin == false)
        {
            return await ReturnValidationError(request, new ValidationResult(Validation.AdminNotSysAdmin, new List<string>() { nameof(result.PasswordNeverExpires) }));            
        }

        if (request.Properties.Where(a => a.Name == "InclusivePermissionAdd").Any() && session.IsSysAdmin == false)
        {
            return await ReturnValidationError(request, new ValidationResult(Validation.AdminNotSysAdmin, new List<string>() { "InclusivePermissionAdd" }));            
        }
            
        if (request.Properties.Any(e => e.Name == nameof(result.EmailAddress)))
        {
            // The email address of an LDAP administrator cannot be changed here.
            if (result.AuthenticationMethod == AuthenticationMethod.Ldap)
            {
                return await ReturnValidationError(request, new ValidationResult(Validation.UserLDAPNameChange));
            }
            // Uniqueness is checked without case against every other administrator that is not
            // deleted.
            string email = request.Properties.FirstOrDefault(e => e.Name == nameof(result.EmailAddress))!.Value!.ToString()!.ToLower();
            if (await db.Administrators.FilterSoftDeleted().AnyAsync(e => e.Id != id && e.EmailAddress.ToLower() == email))
            {
                return await ReturnValidationError(request, new ValidationResult(Validation.AdminEmailInUse, new List<string>() { nameof(result.EmailAddress) }));
            }
        }
        

        // Bind applies the sent properties and runs the custom checks for SystemAdmin and
        // IPWhitelist.
        await ModelBinder.ModelBinder.Bind(result, request.Properties, db
        , ModelBinderCustomCheck<Administrator, MainDatabaseContext>.Create(a=>a.SystemAdmin, ValidateSysAdminChange)
        , ModelBinderCustomCheck<Administrator, MainDatabaseContext>.Create(a=>a.IPWhitelist, ValidateIpWhitelist)
        );

        // The tenant's login cache is cleared on every update, before validation.
        _linkingCachedDataManager.Triggers.ClearAllLogin(session.TenantId);
        result.LastUpdated = _timeProvider.UtcNow();
        _adminActivityFactory.Create(db, result, ActivityType.Modified);
        if (Validate(result))
        {
            int changeCount = await db.SaveChangesAsync();

            // After saving, the privilege cache is refreshed with the administrator's current
            // SystemAdmin value.
            _privilegeCache.UpdatePrivileges(session.TenantId, result.Id, result.SystemAdmin);

            // When callers change their own language or time display settings, they are signed out
            // and a new session is built from the saved record, so the new settings take effect.
            if(request.Properties.Where(e=> e.Name == nameof(result.Language) || 
                                            e.Name == nameof(result.DateTimeFormat) || 
                                            e.Name == nameof(result.MilitaryTime))
                                            .Any() && 
                                            session.AdministratorId == id)
            {
                await HttpContext.SignOutAsync();
                await BuildAdminSession(HttpContext, db, _privilegeCache, session.TenantId, result);
            }
            
            return new OkObjectResult(new UpdateAdministratorResponse()
            {
                Changes = changeCount,
                Id = id
            });
        }

        // A failed validation returns the results of the last Validate call, and nothing is saved.
        return await ReturnValidationError(request, LastValidationResults.ToArray());
    }

}
