/*
 * Handles third-party service-account requests: a POST with no Authorize attribute records a
 * Pending request, and system administrators signed in by cookie, API key or odysseykey can list,
 * fetch, reject or approve it. Each action opens its own database context with using, so it is
 * disposed when the action ends. Approval creates a ServiceAccount administrator with privileges
 * per partition mapped by the permission migrator, saves it, generates an API key and posts the
 * key to the request's callback URL. A failure anywhere in that sequence resets the request to
 * Pending and soft-deletes the administrator, and a finally block saves the outcome before the
 * context is disposed.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.Mvc;
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.APIKeyHelpers;
using ProtectorNet.CommonActors;
using ProtectorNet.DateHelpers;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Utilities;

namespace ProtectorNet.WebServices.ServiceAccountsService;

public class ServiceAccountRequestsController : SydeRo
{
    /// <summary>
    /// Read once, when a request is stored, for the caller's remote IP address; each step uses ?.
    /// so a missing context or connection stores null.
    /// </summary>
    private readonly IHttpContextAccessor                 _httpContextAccessor;
    private readonly ILogger<ServiceAccountRequestsController>    _log;
    /// <summary>
    /// Supplies every RequestedOn and UpdatedOn value and the clock given to API key generation.
    /// </summary>
    private readonly ITimeProvider                        _timeProvider;
    /// <summary>
    /// Turns each permission listed in an approval into one or more permission ids stored as
    /// Privilege rows.
    /// </summary>
    private readonly IPermissionMigrator                  _permissionMigrator;

    public ServiceAccountRequestsController(
        ILogger<ServiceAccountRequestsController>    log,
        IMultiTenantConfigurationManager     multiTenantConfigurationManager,
        ITimeProvider                        timeProvider,
        ITenantDatabaseLocator               dbLocator,
        ACE.Server.ILinkingManager           linkingManager,
        IHttpContextAccessor                 httpContextAccessor,
        IAdminActivityFactory                adminActivityFactory,
        IPermissionMigrator                  permissionMigrator,
        IPrivilegeCache                      privilegeCache)
        : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
    {
        _log = log;
        _timeProvider = timeProvider;
        _httpContextAccessor = httpContextAccessor;
        _permissionMigrator = permissionMigrator;
    }

    [HttpPost("/api/ServiceAccountRequests")]
    public async Task<ActionResult<GenericAddResponse>> Post([FromBody] RequestServiceAccount request)
    {
        // The context is disposed when the action returns, after the save below.
        using var db = await GetDb();

        var language = "en-US";
        // Language falls back to en-US unless a non-empty value is a key of the available-language
        // map.
        if (!string.IsNullOrEmpty(request.Language))
        {
            var languages = LanguageHelper.GetAvailableLanguages();
            if (languages.ContainsKey(request.Language))
                language = request.Language;
        }

        // Create new request
        var accReq = new ServiceAccountRequest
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

        db.ServiceAccountRequests.Add(accReq);
        // The save fills in the Id returned to the caller; the request stays Pending until it is
        // approved or rejected.
        await db.SaveChangesAsync();

        return new OkObjectResult(new GenericAddResponse { Id = accReq.Id });
    }

    [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
    [RequiresSysAdmin]
    [HttpGet("/api/ServiceAccountRequests")]
    public async Task<ActionResult<IPagedResultSet<ServiceAccountRequest>>> Get([FromQuery] QueryServiceAccountRequests request)
    {
        using var db = await GetDb();
        var session = await GetAdminSession();

        IQueryable<ServiceAccountRequest> query = db.ServiceAccountRequests.AsQueryable();

        if (request.Status != null)
            query = query.Where(e => (int)e.Status == (int)request.Status.Value);

        // RequestedOn descending is the default ordering, so the newest requests come first.
        var response = await DefaultPagedResponse(query, request, new OrderByDefinition[] { new OrderByDefinition(OrderByDirection.Descending, nameof(ServiceAccountRequest.RequestedOn)) });
        return new OkObjectResult(response);
    }

    [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
    [RequiresSysAdmin]
    [HttpGet("/api/ServiceAccountRequests/{id}")]
    public async Task<ActionResult<GenericFindResponse<ServiceAccountRequest>>> Get([FromRoute] int id)
    {
        using var db = await GetDb();
        var session = await GetAdminSession();

        var query = await db.ServiceAccountRequests.FirstOrDefaultAsync(e => e.Id == id);
        // A missing request gives 404 with the requested id as the body.
        if (query == null)
            return new NotFoundObjectResult(id);

        return new OkObjectResult(new GenericFindResponse<ServiceAccountRequest>(query));
    }

    [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
    [RequiresSysAdmin]
    [HttpDelete("/api/ServiceAccountRequests")]
    public async Task<ActionResult<GenericDeleteResponse>> Delete([FromQuery] RejectServiceAccount request)
    {
        using var db = await GetDb();
        var session = await GetAdminSession();

        var accountRequest = await db.ServiceAccountRequests.FirstOrDefaultAsync(e => e.Id == request.Id);
        if (accountRequest == null)
            return await ReturnValidationError(request, new ValidationResult(Validation.RecordNotFound));
        // A request already approved or rejected cannot be rejected again.
        if (accountRequest.Status != ServiceAccountRequestStatus.Pending)
            return await ReturnValidationError(request, new ValidationResult("Service Account Request no longer pending"));

        accountRequest.Status = ServiceAccountRequestStatus.Rejected;
        accountRequest.UpdatedOn = _timeProvider.UtcNow();
        // The rejecting administrator is recorded in AdministratorId, and the change is logged as
        // a modification.
        accountRequest.AdministratorId = session.AdministratorId;

        _adminActivityFactory.Create(db, accountRequest, ActivityType.Modified);
        await db.SaveChangesAsync();

        return new OkObjectResult(new GenericDeleteResponse { Id = accountRequest.Id });
    }

    /// <summary>
    /// Sends the API key as a text/plain POST body to CallbackURL; an invalid URL throws from new
    /// Uri and a non-success status throws from EnsureSuccessStatusCode, and either one propagates
    /// to the approval's catch.
    /// </summary>
    private async Task HandleCallback(ServiceAccountRequest request, string apiKey)
    {
        var handler = new HttpClientHandler();

        using var http = new HttpClient(handler);
        var response = await http.SendAsync(new HttpRequestMessage
        {
            Method = HttpMethod.Post,
            RequestUri = new Uri(request.CallbackURL),
            Content = new StringContent(apiKey)
        });

        response.EnsureSuccessStatusCode();
    }

    [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
    [RequiresSysAdmin]
    [HttpPost("/api/ServiceAccountRequests/Approve")]
    public async Task<ActionResult<GenericAddResponse>> Post([FromBody] ApproveServiceAccount request)
    {
        using var db = await GetDb();
        var session = await GetAdminSession();

        var accountRequest = await db.ServiceAccountRequests.FirstOrDefaultAsync(e => e.Id == request.Id);
        if (accountRequest == null)
            return await ReturnValidationError(request, new ValidationResult(Validation.RecordNotFound));
        // Only Pending requests proceed, so one request cannot create two administrators.
        if (accountRequest.Status != ServiceAccountRequestStatus.Pending)
            return await ReturnValidationError(request, new ValidationResult("Service Account Request no longer pending"));

        // Lower-casing both sides makes the check case-insensitive; deleted administrators and
        // other customers' administrators do not block the name.
        var usernameInUse = await db.Administrators.Where(a => a.CustomerId == session.CustomerId && a.Credentials.Username.ToLower() == request.EmailAddress.ToLower() && a.DeletedOn == null).AnyAsync();
        if (usernameInUse)
            return await ReturnValidationError(request, new ValidationResult(Validation.UsernameInUse, new[] { "Username" }));

        // Permissions starts as an empty list so privileges can be added below; a system admin
        // approval leaves it empty.
        var administrator = new Administrator(request.EmailAddress, request.EmailAddress, request.SystemAdmin)
        {
            AuthenticationMethod = AuthenticationMethod.ServiceAccount,
            Language = accountRequest.Language,
            CustomerId = session.CustomerId,
            Timezone = TimeZoneInfo.Local.StandardName,
            Permissions = new List<Privilege>()
        };
        try
        {
            // Approval is recorded first; the partition-not-found and catch paths undo Status and
            // AdministratorId, but UpdatedOn keeps the new time and is saved by finally.
            accountRequest.Status = ServiceAccountRequestStatus.Approved;
            accountRequest.UpdatedOn = _timeProvider.UtcNow();
            accountRequest.AdministratorId = session.AdministratorId;

            if (!request.SystemAdmin)
            {
                // Add permissions
                foreach (var partDetails in request.Privileges)
                {
                    var partition = await db.Partitions.FilterSoftDeleted().FirstOrDefaultAsync(e => e.Id == partDetails.PartitionId);
                    // A missing or soft-deleted partition aborts the approval; returning here
                    // still runs finally, which saves the reverted request, while the
                    // administrator is not yet added and so is not saved.
                    if (partition == null)
                    {
                        accountRequest.Status = ServiceAccountRequestStatus.Pending;
                        accountRequest.AdministratorId = null;
                        return await ReturnValidationError(request, new ValidationResult(Validation.PartitionNotFound));
                    }

                    // Take into account v3 vs v4 permissions
                    foreach (var permissionGroup in partDetails.Permissions)
                    {
                        // One permission group can map to several ids; for example 3 groups
                        // mapping to 2 ids each give 6 privileges on that partition.
                        var outPermissions = _permissionMigrator.MapOldPermission(permissionGroup);
                        foreach (var permission in outPermissions)
                            administrator.Permissions.Add(new Privilege
                            {
                                Administrator = administrator,
                                Partition = partition,
                                PermissionId = permission.ToString() // Store each mapped permission
                            });
                    }
                }
            }

            db.Administrators.Add(administrator);
            // After this save the administrator and its privileges exist, so later failures rely
            // on the soft delete in the catch.
            await db.SaveChangesAsync();

            // Generate API Key HERE
            var content = APIKeyGenerator.GenerateAPIKey(administrator, _timeProvider, 12);
            // The key is generated only after the administrator is saved, and its changes are
            // saved before the key is sent.
            await db.SaveChangesAsync();

            await HandleCallback(accountRequest, content);
            // Activity is logged only once the callback has succeeded; finally saves it.
            _adminActivityFactory.Create(db, accountRequest, ActivityType.ApprovedTarget);
        }
        catch (Exception ex)
        {
            // Every exception in the try lands here, database errors included, even though the
            // response says the callback failed.
            _log.LogError(ex, "Failed to approve service account");

            accountRequest.Status = ServiceAccountRequestStatus.Pending;
            accountRequest.AdministratorId = null;
            // Marks the administrator deleted; if it was never added, as when the failure came
            // before Add, nothing of it is saved.
            administrator.DoSoftDelete();
            return await ReturnValidationError(request, new ValidationResult("Callback failed"));
        }
        finally
        {
            // This save runs on success, on the partition-not-found return and after the catch,
            // always before the using context is disposed.
            await db.SaveChangesAsync();
        }

        // Returns the new administrator's Id, not the request's.
        return new OkObjectResult(new GenericAddResponse { Id = administrator.Id });
    }
}
