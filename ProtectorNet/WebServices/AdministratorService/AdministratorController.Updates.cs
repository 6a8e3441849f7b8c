/*
 * Partial controller endpoints that change administrator data. Each one opens its own database
 * context with GetDb and disposes it in a finally block, so every return path releases it,
 * including early validation errors. UpdateAdministrator loads the target record and rejects
 * restricted fields and duplicate emails. It then binds the remaining properties, saves, and
 * refreshes the privilege cache; when administrators edit their own display settings, it also
 * rebuilds their login session. UpdateAdministratorPrivileges replaces an administrator's
 * privilege rows inside a transaction and then refreshes the cache. RegenerateAPIKey issues a key
 * whose requested expiry is capped by configuration, and the template endpoints store All/Deny
 * privilege selections as JSON and serve that JSON back as a text file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using ProtectorNet.ACE.Server;
using ProtectorNet.APIKeyHelpers;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.Lockset.Schlage.Common;
using ProtectorNet.ModelBinder;
using ProtectorNet.NCE;
using ProtectorNet.Notifications.Abstract;
using ProtectorNet.WebAPI;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebServices.UsersService;
using ProtectorNet.ACE;
using ProtectorNet.DateHelpers;
using System.Security.Claims;
using ProtectorNet.RealTime.Abstract;

namespace ProtectorNet.WebServices.AdministratorService
{
    public partial class AdministratorController : SydeRo
    {
        /// <summary>
        /// Updates the administrator.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns>Task&lt;ActionResult&lt;UpdateAdministratorResponse&gt;&gt;.</returns>
        [ServiceReturnType(typeof(UpdateAdministratorResponse))]
        [HttpPut("/api/Administrators/{id}")]
        public async Task<ActionResult<UpdateAdministratorResponse>> UpdateAdministrator([FromRoute] int id,[FromBody] UpdateAdministrator request)
        {
            var db = await GetDb();
            try
            {
                var session = await GetAdminSession();
                Administrator result;
                // When administrators edit their own record, the query leaves out
                // FilterGlobalByPermission, so self-edits don't need the Administrators
                // permission; editing anyone else adds that filter on top of the customer and
                // soft-delete filters.
                if (session.AdministratorId == id)
                {
                    result = await db.Administrators
                        .Include(e => e.Credentials)
                        .BindCustomer( session.CustomerId)
                        .FilterSoftDeleted()
                        .FirstOrDefaultAsync(e => e.Id == id);
                }
                else
                {
                    result = await db.Administrators
                        .Include(e => e.Credentials)
                        .BindCustomer(session.CustomerId)
                        .FilterGlobalByPermission(session, Permissions.Edit_Administrators)
                        .FilterSoftDeleted()
                        .FirstOrDefaultAsync(e => e.Id == id);
                }
              
                // A record hidden by any of the filters above looks the same as a missing one and
                // ends the request with an exception, not a not-found result.
                if (result == null)
                    throw new InvalidOperationException("Administrator Not Found");
      
                // This check and the next two share one rule: only a system administrator may send
                // SystemAdmin, PasswordNeverExpires or InclusivePermissionAdd, whatever the value.
                // Only the first offending name, in that order, is reported.
                if (request.Properties.Where(a=>a.Name == "SystemAdmin").Any() && !session.IsSysAdmin)
                {
                    return await ReturnValidationError(request, new ValidationResult(Validation.AdminNotSysAdmin, new List<string>(){"SystemAdmin"}));
                }
                if (request.Properties.Where(a=>a.Name == "PasswordNeverExpires").Any() && !session.IsSysAdmin)
                {
                    return await ReturnValidationError(request, new ValidationResult(Validation.AdminNotSysAdmin, new List<string>(){"PasswordNeverExpires"}));
                }
                if (request.Properties.Where(a=>a.Name == "InclusivePermissionAdd").Any() && !session.IsSysAdmin)
                {
                    return await ReturnValidationError(request, new ValidationResult(Validation.AdminNotSysAdmin, new List<string>(){"InclusivePermissionAdd"}));
                }
                if (request.Properties.Any(e => e.Name == "EmailAddress"))
                {
                    // LDAP administrators are refused any email change before the uniqueness check
                    // runs.
                    if (result.AuthenticationMethod == AuthenticationMethod.Ldap)
                    {
                        return await ReturnValidationError(request, new ValidationResult(Validation.UserLDAPNameChange));
                    }
                    var email = request.Properties
                        .FirstOrDefault(e => e.Name == "EmailAddress")
                        .Value.ToString().ToLower();

                    if (await db.Administrators
                            .FilterSoftDeleted()
                            .Where(e => e.EmailAddress.ToLower() == email && e.Id != result.Id)
                            .AnyAsync())
                    {
                        return await ReturnValidationError(request, new ValidationResult(Validation.AdminEmailInUse,new List<string>(){"EmailAddress"}));
                    }
                }

                // The OAuth provider targets the related Credentials row, not an Administrator
                // column, so it is split off here and kept out of the properties handed to Bind.
                var oauthProviderProp = request.Properties?.FirstOrDefault(p =>
                    p.Name == $"{nameof(Administrator.Credentials)}.{nameof(Credential.OAuthProvider)}");

                var bindableProperties = request.Properties?.Where(
                    p => p.Name != $"{nameof(Administrator.Credentials)}.{nameof(Credential.OAuthProvider)}").ToArray();

                // Bind writes the remaining properties onto the tracked entity. Changes to
                // SystemAdmin and IPWhitelist are routed through ValidateSysAdminChange and
                // ValidateIpWhitelist.
                await result.Bind( bindableProperties, db, 
                    ModelBinderCustomCheck<Administrator, MainDatabaseContext>.Create(a=>a.SystemAdmin,
                        ValidateSysAdminChange),
                    ModelBinderCustomCheck<Administrator, MainDatabaseContext>.Create(a=>a.IPWhitelist,
                        ValidateIpWhitelist)
                );

                var authMethodProp = bindableProperties?.FirstOrDefault(p => p.Name == nameof(Administrator.AuthenticationMethod));

            // The provider is stored only when this same request sends AuthenticationMethod and
            // the bound result is OAuth. A request carrying only the provider, for an
            // administrator already on OAuth, leaves the provider unchanged.
            if (authMethodProp != null && result.AuthenticationMethod == AuthenticationMethod.OAuth)
            {
                if (oauthProviderProp != null)
                {
                    // The Include on Credentials above means an existing row is already loaded
                    // here. A new Credential built from the administrator's email is created only
                    // when none exists.
                    if (result.Credentials == null)
                    {
                        result.Credentials = new Credential(result.EmailAddress);
                        db.Credentials.Add(result.Credentials);
                    }

                    result.Credentials.OAuthProvider = oauthProviderProp.Value?.ToString();
                }
            }
                // Login caches for the tenant are cleared before validation, so this happens even
                // when the update is later rejected.
                _linkingCachedDataManager.Triggers.ClearAllLogin(session.TenantId);
                result.LastUpdated = _timeProvider.UtcNow();
                // The activity entry goes into the same context, so the SaveChangesAsync below
                // persists it together with the administrator changes.
                _adminActivityFactory.Create(db, result, ActivityType.Modified);
                if (Validate(result))
                {
                    var changeCount = await db.SaveChangesAsync();
                    // The cache is refreshed only after a successful save, passing the saved
                    // SystemAdmin flag.
                    _privilegeCache.UpdatePrivileges(session.TenantId, result.Id, result.SystemAdmin, null, null);

                    // When administrators change Language, DateTimeFormat or MilitaryTime on
                    // themselves, the sign-in is dropped and rebuilt from the saved record so the
                    // new settings apply right away. A live realtime session for the same user
                    // also gets the new language.
                    if (request.Properties.Any(e =>
                            e.Name == "Language" ||
                            e.Name == "DateTimeFormat" ||
                            e.Name == "MilitaryTime") && session.AdministratorId == id)
                    {
                        await HttpContext.SignOutAsync();
                        await HttpContext.BuildAdminSession(db, _privilegeCache, session.TenantId, result);

                        if (_realtimeSessionStore.TryGetSession(session.TenantId, session.UserName, out var rtSession))
                        {
                            rtSession.Language = result.Language;
                        }
                    }

                    return new OkObjectResult(new UpdateAdministratorResponse
                        {Changes = changeCount, Id = id});
                }
                // LastValidationResults holds the failures gathered by the Validate call above;
                // nothing is saved on this path.
                return await ReturnValidationError(request,LastValidationResults.ToArray());
            }
            finally
            {
                db?.Dispose();
            }
        }

        /// <summary>
        /// Updates the administrator privileges.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="request">The request.</param>
        [RequiresSysAdmin]
        [HttpPut("/api/Administrators/{id}/Privileges")]
        public async Task<IActionResult> UpdateAdministratorPrivileges([FromRoute] int id,
            [FromBody] UpdateAdministratorPrivileges request)
        {
            var session = await GetAdminSession();
            var db = await GetDb();
            try
            {
                Administrator admin = await db.Administrators.FilterSoftDeleted()
                    .FirstOrDefaultAsync(e => e.Id == id);
                // Only soft-deleted rows are filtered here; there is no customer binding or
                // permission filter.
                if (admin == null)
                    return ReturnNotFoundError(nameof(id), id);
                
                // The delete and the insert share one transaction. If ParsePrivileges or the save
                // throws, the transaction is disposed without a commit and the deleted rows come
                // back.
                var transaction = db.Database.BeginTransaction();
                try
                {
                    await db.Privileges.Where(e => e.AdministratorId == id)
                        .ExecuteDeleteAsync();
                    
                    // ParsePrivileges builds the new privilege entities for this administrator
                    // from the request.
                    var privileges = ParsePrivileges(admin, request.Privileges);
                    admin.LastUpdated = _timeProvider.UtcNow();

                    db.Privileges.AddRange(privileges);
                    // The new privilege rows and the LastUpdated change are written in a single
                    // save inside the transaction.
                    await db.SaveChangesAsync();
                    await transaction.CommitAsync();
                    // The cache is updated only after the commit, so a failure at any earlier step
                    // leaves it as it was.
                    await _privilegeCache.UpdateAdmin(session.TenantId, admin.Id);
                    return Ok(new AdministratorGlobalResponse<Administrator>(admin));
                }
                finally
                {
                    transaction?.Dispose();
                }

            }
            finally
            {
                db?.Dispose();
            }
        }

        /// <summary>
        /// Regerates the API key.
        /// </summary>
        /// <param name="administratorId"></param>
        /// <param name="request">The request.</param>
        /// <returns>ActionResult&lt;ServiceAccountResponse&gt;.</returns>
        [SwaggerNotDocumented]
        [HttpPut("/api/ServiceAccounts")]
        [HttpPut("/api/ServiceAccounts/{administratorId}")]
        [RequiresSysAdmin]
        public async Task<ActionResult<ServiceAccountResponse>> RegenerateAPIKey([FromRoute]int? administratorId,[FromBody] GenerateAPIRequest request)
        {
            var db = await GetDb();
            try
            {
                var session = await GetAdminSession();
                // Without a route id, the key is regenerated for the caller's own account.
                int? adminId = administratorId ?? session.AdministratorId;
                var admin = await db.Administrators.Where(a=>a.Id == adminId)
                    .FilterSoftDeleted()
                    .FirstOrDefaultAsync();

                if (admin == null)
                    return  new NotFoundObjectResult(administratorId);
                // The cap applies only when MaxAPIKeyExpiry is positive and the request asks for
                // more than that. For example, with a maximum of 24, a request of 48 becomes 24,
                // while a request of 10 is kept. A missing request or a missing expiry falls back
                // to 12, which is capped the same way.
                var expiry = request?.Expiry ?? 12;
                if (_authOptions.MaxAPIKeyExpiry > 0 && expiry > _authOptions.MaxAPIKeyExpiry)
                        expiry = _authOptions.MaxAPIKeyExpiry;
                // The response below reads ServiceAccountValidTo.Value, so the administrator must
                // have that value after key generation.
                var result = APIKeyGenerator.GenerateAPIKey(admin, _timeProvider, expiry);

                _adminActivityFactory.Create(db, admin, ActivityType.RegeneratedParamForTarget, "ServiceAccountKey");

                // This single save persists the key change and the ServiceAccountKeyReset
                // activity.
                await db.SaveChangesAsync();
                return new OkObjectResult(new ServiceAccountResponse
                {
                    ResponseKey = result, 
                    Expiry = admin.ServiceAccountValidTo.Value
                });
            }
            finally
            {
                db?.Dispose();
            }
        }

        /// <summary>
        /// Downloads the privilege template.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns>Task&lt;IActionResult&gt;.</returns>
        [RequiresSysAdmin]
        [HttpGet("/api/Administrators/Export/Privileges/Download/{id}")]
        public async Task<IActionResult> DownloadPrivilegeTemplate([FromRoute] int? id)
        {
            var session = await GetAdminSession();
            var db = await GetDb();
            try
            {
                // A null id matches no row, so the request ends in the validation error below.
                var privilegeTemplate =
                    await db.PrivilegeTemplates.Where(e => e.Id == id)
                        .FilterSoftDeleted()
                        .FirstOrDefaultAsync();

                if (privilegeTemplate == null)
                    return await ReturnValidationError(null, new ValidationResult("Existing template not found"));

                // The writer buffers text, so FlushAsync must run before ToArray; otherwise the
                // byte array could come out incomplete or empty.
                var ms = new System.IO.MemoryStream();
                var tw = new System.IO.StreamWriter(ms);
                await tw.WriteAsync(privilegeTemplate.Template);
                await tw.FlushAsync();

                var bytes = ms.ToArray();
                ms.Close();
                // The download name is the template name followed by ".prtxt".
                return new FileContentResult(bytes, "application/text")
                {
                    FileDownloadName = privilegeTemplate.Name + ".prtxt"
                };
            }
            finally
            {
                db?.Dispose();
            }
        }

        /// <summary>
        /// Saves the privilege template.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="id">The identifier.</param>
        /// <returns>Task&lt;IActionResult&gt;.</returns>
        [RequiresSysAdmin]
        [HttpPost("/api/Administrators/Export/Privileges")]
        [HttpPut("/api/Administrators/Export/Privileges/{id}")]
        public async Task<IActionResult> SavePrivilegeTemplate([FromBody] ExportAdministratorPrivileges request, [FromRoute] int? id)
        {
            var session = await GetAdminSession();
            var db = await GetDb();
            try
            {
                var allowArray = new List<string>();
                var denyArray = new List<string>();
                // Every scope of every privilege must have an empty Actors list. A single
                // actor-restricted scope rejects the whole request before anything is saved.
                foreach (var privilege in request.Privileges)
                {
                    foreach (PermissionPrivilege scope in privilege.Value.Values)
                    {
                        if (scope.Actors.Count > 0)
                            return await ReturnValidationError(null,
                                new ValidationResult(
                                    $"{privilege.Key} has incorrect invalid type for exporting. All privleges selected must be of All/Deny kind"));
                        PermissionPrivilege permission = scope;

                        // Scopes whose mode is All add the privilege key to the allow list and
                        // Deny adds it to the deny list; any other mode adds nothing. A key with
                        // several scopes can appear more than once.
                        if (permission.Mode == PrivilegeMode.All)
                            allowArray.Add(privilege.Key.ToString());
                        else
                        if (permission.Mode == PrivilegeMode.Deny)
                            denyArray.Add(privilege.Key.ToString());
                    }
                }

                // Allow and Deny are already JSON strings, and the item itself is serialized again
                // below. So an allow list of ["X"] is stored as the string "[\"X\"]" inside the
                // template JSON.
                var result = new PrivilegeTemplateItem
                {
                    Deny = JsonConvert.SerializeObject(denyArray), 
                    Allow = JsonConvert.SerializeObject(allowArray)
                };
                // A null id creates a new template owned by the caller; a route id updates an
                // existing template.
                if (id == null)
                {
                    var privilegeTemplate = new PrivilegeTemplate
                    {
                        Name = request.Name,
                        Template = JsonConvert.SerializeObject(result),
                        AdministratorId = session.AdministratorId
                    };
                    db.PrivilegeTemplates.Add(privilegeTemplate);
                    await db.SaveChangesAsync();

                    return Ok(privilegeTemplate.Id);
                }
                else
                {
                    // Unlike the download endpoint, this lookup applies no soft-delete filter.
                    var existingPrivilege = await db.PrivilegeTemplates.Where(e => e.Id == id)
                        .FirstOrDefaultAsync();

                    if (existingPrivilege == null)
                        return await ReturnValidationError(null,
                            new ValidationResult("Existing template not found"));

                    // Only Template is replaced here; the stored Name and AdministratorId stay as
                    // they were, whatever name the request sends.
                    existingPrivilege.Template = JsonConvert.SerializeObject(result);
                    await db.SaveChangesAsync();
                    return Ok(existingPrivilege.Id);
                }

            }
            finally
            {
                db?.Dispose();
            }
        }
    }
}
