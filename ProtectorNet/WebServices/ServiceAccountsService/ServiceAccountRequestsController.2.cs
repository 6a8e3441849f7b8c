/*
 * Receives service-account requests from third parties and lets system administrators list, view,
 * approve or reject them. The POST that stores a request as Pending carries no Authorize
 * attribute, while approval and rejection refuse any request that is no longer Pending, so each
 * request is decided once. Approval builds an Administrator with per-partition privileges mapped
 * through the permission migrator, saves it, generates an API key and posts that key to the
 * request's callback URL. If any approval step throws, the request goes back to Pending and the
 * new administrator is soft-deleted, and a finally block saves whatever state results.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.APIKeyHelpers;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Utilities;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.ServiceAccountsService;

[ServiceDescription("Service Accounts Requests Service", "Allows third parties to request service accounts and for administrator to manage requests")]
public class ServiceAccountRequestsController: SydeRo
{
    /// <summary>
    /// Used only when storing a request, to read the caller's remote IP address; the ?. chain
    /// stores null when the context or connection is absent.
    /// </summary>
    private readonly IHttpContextAccessor _httpContextAccessor;
    /// <summary>
    /// Source of every RequestedOn and UpdatedOn timestamp written here, and the clock handed to
    /// API key generation.
    /// </summary>
    private readonly ITimeProvider _timeProvider;
    /// <summary>
    /// Maps each permission named in an approval to the permission ids actually stored on Privilege
    /// rows.
    /// </summary>
    private readonly IPermissionMigrator _permissionMigrator;
    private readonly ILogger<ServiceAccountRequestsController> _log;

    /// <summary>
    /// Keeps the four dependencies this controller uses itself and passes the rest to SydeRo.
    /// </summary>
    public ServiceAccountRequestsController(ILogger<ServiceAccountRequestsController> log,
        IMultiTenantConfigurationManager multiTenantConfigurationManager,
        ITimeProvider timeProvider,
        ITenantDatabaseLocator dbLocator,
        ILinkingManager linkingManager,
        IHttpContextAccessor httpContextAccessor,
        IAdminActivityFactory adminActivityFactory,
        IPermissionMigrator permissionMigrator,
        IPrivilegeCache privilegeCache):
        base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
    {
        _log = log;
        _timeProvider = timeProvider;
        _httpContextAccessor = httpContextAccessor;
        _permissionMigrator = permissionMigrator;
    }

    /// <summary>
    /// Unlike the other actions, this one has no Authorize or RequiresSysAdmin attribute; it only
    /// records a Pending request for a system administrator to decide later.
    /// </summary>
    [HttpPost("/api/ServiceAccountRequests")]
    public async Task<ActionResult<GenericAddResponse>> Post([FromBody] RequestServiceAccount request)
    {
        var db = await GetDb();
        
        //Validation - validate language
        var language = "en-US";
        // The requested language is kept only when it is a key of the available-language map; an
        // empty, null or unlisted value falls back to en-US.
        if (!string.IsNullOrEmpty(request.Language) && LanguageHelper.GetAvailableLanguages().ContainsKey(request.Language))
            language = request.Language;
        
        var accountRequest = new ServiceAccountRequest()
        {
            Name = request.Name,
            Language = language,
            Status = ServiceAccountRequestStatus.Pending,
            CallbackURL = request.CallbackURL,
            RequestedSysAdmin = request.RequestedSysAdmin,
            RequestedPermissionsCSV = request.RequestedPermissionsCSV,
            RequestedOn = _timeProvider.UtcNow(),
            UpdatedOn = _timeProvider.UtcNow(),
            IPAddress = _httpContextAccessor.HttpContext?.Connection?.RemoteIpAddress?.ToString(),
            CustomerId = 1
        };
        
        db.ServiceAccountRequests.Add(accountRequest);
        // Saving assigns the new request its Id, which is returned so the caller can refer to it
        // later.
        await db.SaveChangesAsync();

        return new OkObjectResult(new GenericAddResponse() { Id = accountRequest.Id });
    }

    [Authorize(AuthenticationSchemes = "Cookies,apikey")]
    [RequiresSysAdmin()]
    [HttpGet("/api/ServiceAccountRequests")]
    public async Task<ActionResult<IPagedResultSet<ServiceAccountRequest>>> Get([FromQuery] QueryServiceAccountRequests request)
    {
        var db = await GetDb();
        var session = await GetAdminSession();
        
        var query = db.ServiceAccountRequests.AsQueryable();

        // Without a Status filter every request is listed; with one, only requests in that state.
        if (request.Status != null)
        {
            query = query.Where(e => e.Status == request.Status);
        }
        
        // Paging comes from the shared DefaultPagedResponse, with RequestedOn descending as the
        // default ordering, so the newest requests come first.
        var response = await DefaultPagedResponse<ServiceAccountRequest>(query, request, new OrderByDefinition(OrderByDirection.Descending, "RequestedOn"));
        
        //Return response
        return new OkObjectResult(response);
    }
    
    [Authorize(AuthenticationSchemes = "Cookies,apikey")]
    [RequiresSysAdmin()]
    [HttpGet("/api/ServiceAccountRequests/{Id}")]
    public async Task<ActionResult<GenericFindResponse<ServiceAccountRequest>>> Get([FromRoute] int id)
    {
        var db = await GetDb();
        var session = await GetAdminSession();
        
        var query = await db.ServiceAccountRequests.FirstOrDefaultAsync(e => e.Id == id);

        // An unknown id answers 404 with the id itself as the body, not a validation error.
        if (query == null)
            return new NotFoundObjectResult(id);
        
        return new OkObjectResult(new GenericFindResponse<ServiceAccountRequest>(query));
    }
    
    [Authorize(AuthenticationSchemes = "Cookies,apikey")]
    [RequiresSysAdmin()]
    [HttpPost("/api/ServiceAccountRequests/Approve")]
    public async Task<ActionResult<GenericAddResponse>> Post([FromBody] ApproveServiceAccount request)
    {
        var db = await GetDb();
        var session = await GetAdminSession();

        var accountRequest = await db.ServiceAccountRequests.FirstOrDefaultAsync(e => e.Id == request.Id);
        
        //Validate
        if (accountRequest == null)
            return await ReturnValidationError(request, new ValidationResult(Lang.Validation.RecordNotFound));
        // Only Pending requests can be approved, which stops a second approval from creating
        // another administrator for the same request.
        if (accountRequest.Status != ServiceAccountRequestStatus.Pending)
            return await ReturnValidationError(request, new ValidationResult("Service Account Request no longer pending"));
        //Look for a duplicate username on all partitions for this tenant
        if (await db.Administrators.Where(a=>
            a.CustomerId == session.CustomerId &&
            a.Credentials.Username.ToLower() == request.EmailAddress.ToLower() &&
            a.DeletedOn == null
            ).AnyAsync())
            return await ReturnValidationError(request, new ValidationResult(Lang.Validation.UsernameInUse, new [] { "Username" }) );
        
        // The email address is passed as both of the first two constructor arguments; the account
        // uses local authentication, the request's language and the server's local standard time
        // zone name.
        var admin = new Administrator(request.EmailAddress, request.EmailAddress, request.SystemAdmin)
        {
            AuthenticationMethod = AuthenticationMethod.Local,
            Language = accountRequest.Language,
            CustomerId = session.CustomerId,
            Timezone = TimeZoneInfo.Local.StandardName
        };

        //Errors at this point would orphan the user
        try
        {
            try
            {
                // The request is marked Approved before any work, so the partition-not-found and
                // catch paths must put Status and AdministratorId back; UpdatedOn is not reverted
                // and is still saved by the finally block.
                accountRequest.Status = ServiceAccountRequestStatus.Approved;
                accountRequest.UpdatedOn = _timeProvider.UtcNow();
                accountRequest.AdministratorId = session.AdministratorId;

                if (!request.SystemAdmin)
                {
                    foreach (var partDetails in request.Privileges)
                    {
                        var part = await db.Partitions.FilterSoftDeleted().FirstOrDefaultAsync(e => e.Id == partDetails.PartitionId);

                        // Returning here still runs the outer finally, which saves the reverted
                        // request; the administrator has not been added to db yet, so nothing of
                        // it is saved.
                        if (part == null)
                        {
                            accountRequest.Status = ServiceAccountRequestStatus.Pending;
                            accountRequest.AdministratorId = null;
                            return await ReturnValidationError(request, new ValidationResult(Lang.Validation.PartitionNotFound));
                        }
                        
                        foreach (var perm in partDetails.Permissions)
                        {
                            // One old permission can map to several new ids, each becoming its own
                            // Privilege; a partition listing 2 permissions that each map to 2 ids
                            // yields 4 privileges.
                            foreach (var mappedPermission in _permissionMigrator.MapOldPermission(perm))
                            {
                                admin.Permissions.Add(new Privilege()
                                    { Administrator = admin, Partition = part, PermissionId = mappedPermission.ToString() });
                            }
                        }
                    }
                }

                db.Administrators.Add(admin);
                // The administrator and its privileges are saved before the key is generated, so
                // any failure from here on relies on the soft delete in the catch to undo them.
                await db.SaveChangesAsync();

                //Now send back API Key

                var apiKey = APIKeyGenerator.GenerateAPIKey(admin, _timeProvider, 12);
                // This save follows key generation and comes before the callback, so whatever the
                // generator changed on tracked entities is stored before the key leaves the
                // server.
                await db.SaveChangesAsync();

                //Now we can send
                await HandleCallback(accountRequest, apiKey);
            
                // Activity is recorded only after the callback succeeded; the finally block's save
                // stores it.
                _adminActivityFactory.Create(db, accountRequest, ActivityType.ApprovedRecordType);
            }
            catch (Exception ex)
            {
                // Any exception from the saves, key generation or callback ends here, though the
                // error returned always names the callback.
                _log.LogError(ex, "Failed to approve service account");
                
                accountRequest.Status = ServiceAccountRequestStatus.Pending;
                accountRequest.AdministratorId = null;
                // If the failure came before the administrator was added, this soft delete touches
                // an untracked object and nothing of it is saved.
                admin.DoSoftDelete();
                return await ReturnValidationError(request, new ValidationResult("Callback failed"));
            }
        }
        finally
        {
            // Runs on success, on the early return inside the try and after the catch, persisting
            // the final request state, the soft delete or the activity entry.
            await db.SaveChangesAsync();
        }
        
        // The response Id is the new administrator's, not the request's.
        return new OkObjectResult(new GenericAddResponse() { Id = admin.Id });
    }
    
    [Authorize(AuthenticationSchemes = "Cookies,apikey")]
    [RequiresSysAdmin()]
    [HttpDelete("/api/ServiceAccountRequests")]
    public async Task<ActionResult<GenericDeleteResponse>> Delete([FromQuery] RejectServiceAccount request)
    {
        var db = await GetDb();
        var session = await GetAdminSession();

        var accountRequest = await db.ServiceAccountRequests.FirstOrDefaultAsync(e => e.Id == request.Id);
        
        if (accountRequest == null)
            return await ReturnValidationError(request, new ValidationResult(Lang.Validation.RecordNotFound));
        // Only Pending requests can be rejected, so an approved request cannot later be turned
        // into Rejected.
        if (accountRequest.Status != ServiceAccountRequestStatus.Pending)
            return await ReturnValidationError(request, new ValidationResult("Service Account Request no longer pending"));
        
        accountRequest.Status = ServiceAccountRequestStatus.Rejected;
        accountRequest.UpdatedOn = _timeProvider.UtcNow();
        // AdministratorId records who rejected the request, just as approval records the approver.
        accountRequest.AdministratorId = session.AdministratorId;
        
        _adminActivityFactory.Create(db, accountRequest, ActivityType.RejectedRecordType);

        await db.SaveChangesAsync();
        
        return new OkObjectResult(new GenericDeleteResponse() { Id = accountRequest.Id});
    }

    /// <summary>
    /// Posts the raw API key as a text/plain body to CallbackURL; a malformed URL throws from the
    /// Uri constructor and a non-success status throws from EnsureSuccessStatusCode, both caught by
    /// the approval's catch.
    /// </summary>
    private async Task HandleCallback(ServiceAccountRequest request, string apiKey)
    {
        var handler = new HttpClientHandler();
        using var http = new HttpClient(handler);
        
        var response = await http.SendAsync(new HttpRequestMessage()
        {
            Method = HttpMethod.Post,
            RequestUri = new Uri(request.CallbackURL),
            Content = new StringContent(apiKey)
        });
        response.EnsureSuccessStatusCode();
    }
}
