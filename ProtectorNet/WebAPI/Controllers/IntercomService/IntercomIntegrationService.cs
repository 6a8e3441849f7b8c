/*
 * Serves the intercom integration endpoints, gated behind the SIP feature flag, over the tenant
 * database and the live recording server sessions. Reads go through the intercoms the admin's
 * partitions allow and then select each intercom's integration, so access is decided per intercom.
 * An update binds the request properties, validates and logs the change, copies a changed address
 * host into linked intercoms, saves, and then pushes the integration to the recording server's
 * live session if it has one. A search sends the address and credentials through an online
 * recording server and maps each search outcome to a response or a validation error.
 */
using System.Runtime.InteropServices;
using Microsoft.AspNetCore.Antiforgery;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;
using Microsoft.FeatureManagement.Mvc;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Cameras.Abstract.Recording;
using ProtectorNet.Cameras.Common.Recording;
using ProtectorNet.Cameras.Recording;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Db.Intercoms;
using ProtectorNet.Intercoms.Abstract;
using ProtectorNet.ModelBinder;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebServices;

namespace ProtectorNet.WebAPI.Controllers.IntercomService;

[FeatureGate(VendorFeatureFlags.Intercom)]
[Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
public class IntercomIntegrationService : SydeRo
{
    /// <summary>
    /// Holds the live recording server sessions, looked up by tenant and server id. The update
    /// endpoint uses it to push changes and the search endpoint uses it to run discovery.
    /// </summary>
    private readonly IRecordingSessionStore _recordingSessionStore;
    /// <summary>
    /// Only IgnoreAkuvoxModelCheck is read here, and it matters only when searching for Akuvox
    /// intercoms.
    /// </summary>
    private readonly IntercomOptions _intercomOptions;
    
    public IntercomIntegrationService(IMultiTenantConfigurationManager mtfConfig, ITenantDatabaseLocator dbLocator, ILinkingManager linkingManager, IAdminActivityFactory adminActivityFactory, IPrivilegeCache privilegeCache, IRecordingSessionStore recordingSessionStore, IntercomOptions intercomOptions) : base(mtfConfig, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
    {
        _recordingSessionStore = recordingSessionStore;
        _intercomOptions = intercomOptions;
    }

    /// <summary>
    /// Models are listed for any admin with IntercomsManage in at least one partition; no database
    /// access is involved.
    /// </summary>
    [RequiresAccessToAnyPartition(Permissions.View_Intercoms)]
    [HttpGet("/api/IntercomIntegrations/Models")]
    public ActionResult<GenericListResponse<IntercomModel>> QueryIntercomModels([FromServices] IntercomModelManager modelManager)
    {
        return Ok(new GenericListResponse<IntercomModel>(modelManager.GetModels()));
    }
        
    /// <summary>
    /// One action serves both routes; recordingServerId is null on the unscoped route, and then no
    /// server filter is applied.
    /// </summary>
    [HttpGet("/api/IntercomIntegrations")]
    [HttpGet("/api/RecordingServers/{recordingServerId}/IntercomIntegrations")]
    public async Task<ActionResult<GenericPagedResponse<IntercomIntegration>>> QueryIntercomIntegrations([FromRoute] int? recordingServerId, [FromQuery] GenericPagedRequest<IntercomIntegration> request, CancellationToken ct = default)
    {
        HCCustomSession session = await GetAdminSession();
        using MainDatabaseContext db = await GetDb();
        // Soft-deleted intercoms and intercoms outside the admin's permitted partitions are
        // removed before projecting to their integrations, and the request's filter then applies
        // to the integration rows.
        IQueryable<IntercomIntegration> query = db.Intercoms.FilterSoftDeleted().FilterActorByPermission(session, e => e.Site.PartitionId, e => e.Id, Permissions.View_Intercoms).Select(e => e.Integration).OptionalFilter(request.Filter);
        if (recordingServerId != null) query = query.Where(e => e.RecordingServerId == recordingServerId);
        // Name ascending is the default sort, applied through the shared paging helper.
        return Ok(await DefaultPagedResponse(query, request, ct, new OrderByDefinition(OrderByDirection.ASC, "Name")));
    }

    [HttpGet("/api/IntercomIntegrations/{id}")]
    [ProducesResponseType(typeof(BaseResponse), StatusCodes.Status404NotFound)]
    public async Task<ActionResult<GenericFindResponse<IntercomIntegration>>> FindIntercomIntegration([FromRoute] int id, CancellationToken ct = default)
    {
        HCCustomSession session = await GetAdminSession();
        using MainDatabaseContext db = await GetDb();
        // An integration is found only through a non-deleted intercom the admin may see. An
        // existing integration whose intercoms are all hidden or deleted still returns 404.
        var intercomServer = await db.Intercoms.Include(e => e.Integration).ThenInclude(e => e.RecordingServer).ThenInclude(e => e.SIPService).ThenInclude(e => e.Hosts).FilterSoftDeleted().FilterActorByPermission(session, e => e.Site.PartitionId, e => e.Id, Permissions.View_Intercoms).Select(e => e.Integration).Where(e => e.Id == id).FirstOrDefaultAsync();
        if (intercomServer == null)
        {
            return ReturnNotFoundError(nameof(id), id);
        }
        return Ok(new GenericFindResponse<IntercomIntegration>(intercomServer));
    }

    [HttpPut("/api/IntercomIntegrations/{id}")]
    [ProducesResponseType(typeof(BaseResponse), StatusCodes.Status404NotFound)]
    public async Task<ActionResult<GenericLiveUpdateResponse>> UpdateIntercomIntegration([FromRoute] int id, [FromBody] GenericUpdateRequest request)
    {
        RecordingSession? recordingSession = default;
        using MainDatabaseContext db = await GetDb();
        HCCustomSession session = await GetAdminSession();
        // Unlike the read endpoints, this lookup also requires IntercomsManage for the intercom's
        // partition before the integration can be edited.
        IntercomIntegration? result = await db.Intercoms.FilterSoftDeleted().FilterActorByPermission(session, e => e.Site.PartitionId, e => e.Id, Permissions.View_Intercoms).Select(e => e.Integration).Where(e => e.Id == id).FirstOrDefaultAsync();
        if (result == null) return ReturnNotFoundError(nameof(id), id);
            
        // Binding must come before Validate so the new values are the ones checked; a failed
        // validation returns before anything is saved.
        await ModelBinder.ModelBinder.Bind(result, request.Properties, db);

        if (!Validate(result)) return await ReturnValidationError(request, LastValidationResults.ToArray());
            
        result.LastUpdated = DateTime.UtcNow;
        _adminActivityFactory.Create(db, result, ActivityType.Modified);

        // Linked intercoms are touched only when Address is among the sent properties, matched
        // case-insensitively. Other edits leave their Config alone.
        if (request.Properties.Any(e => e.Name.Equals("Address", StringComparison.OrdinalIgnoreCase)))
        {
            // An address with no parsable host leaves the intercoms unchanged, but the integration
            // update itself still saves.
            if (TryGetAddressHost(result.Address, out string? host))
            {
                var intercoms = await db.Intercoms.FilterSoftDeleted().Where(e => e.IntercomIntegrationId == id)
                    .ToListAsync();
                foreach (var intercom in intercoms)
                {
                    // Only intercoms that already have a Network.IP entry are changed; no new key
                    // is added to a Config that lacks it.
                    if (intercom.Config != null && intercom.Config.ContainsKey("Network.IP"))
                    {
                        intercom.Config["Network.IP"] = host;
                        // Marking the entry Modified makes SaveChanges write the row even though
                        // only a value inside Config changed in place.
                        db.Entry(intercom).State = EntityState.Modified;
                    }
                }
            }
        }
        
        // Saving before the live push means changeCount includes both the integration row and any
        // intercom rows edited above.
        int changeCount = await db.SaveChangesAsync();
        Guid? configId = null;
        // ConfigId stays null when the server has no live session or the session is not a
        // RecordingSession, so the response shows whether a live push was sent.
        if (_recordingSessionStore.TryGetSession(session.TenantId, result.RecordingServerId,
                out IRecordingSession? iSession) && (recordingSession = iSession as RecordingSession) != null)
        {
            // A fresh id is registered as a config token under the admin's user name and then used
            // for the config update. The same id is returned to the caller.
            configId = Guid.NewGuid();
            recordingSession.AddConfigToken(session.UserName, configId.Value);
            recordingSession.Config.Update(configId.Value, result);
        }
            
        return Ok(new GenericLiveUpdateResponse
        {
            Changes = changeCount, Id = result.Id,
            ConfigId = configId,
        });
    }
    
    private static bool TryGetAddressHost(string address, out string? host)
    {
        host = null;
        // Null, empty or whitespace addresses give false with host left null.
        if (string.IsNullOrWhiteSpace(address)) return false;

        string normalized = address.Trim();
        if (!normalized.StartsWith("http://", StringComparison.OrdinalIgnoreCase) &&
            !normalized.StartsWith("https://", StringComparison.OrdinalIgnoreCase)) 
        {
            normalized = "http://" + normalized;
        }

        if (Uri.TryCreate(normalized, UriKind.Absolute, out Uri? uri) && 
            !string.IsNullOrEmpty(uri.Host))
        {
            host = uri.Host;
            return true;
        }
        return false;
    }


    [HttpPost("/api/IntercomIntegrations/Search")]
    [ProducesResponseType(typeof(BaseResponse), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(BaseResponse), StatusCodes.Status400BadRequest)]
    public async Task<ActionResult<GenericListResponse<SearchedIntercom>>> SearchIntercomIntegration([FromBody] SearchIntercomIntegration request)
    {
        HCCustomSession session = await GetAdminSession();
        using MainDatabaseContext db = await GetDb();
        // Model-state errors are reported before any recording server lookup.
        if (!ModelState.IsValid) return await ReturnValidationError(LastValidationResults);
            
        // The server must be non-deleted and visible under RSView; otherwise the id is reported as
        // not found.
        RecordingServer? recordingServer = await db.RecordingServers.FilterSoftDeleted().FilterActorByPermission(session, Permissions.View_Camera_Systems).Where(e => e.Id == request.RecordingServerId).FirstOrDefaultAsync();
        if (recordingServer == null) return ReturnNotFoundError(nameof(request.RecordingServerId), request.RecordingServerId);
        if (_recordingSessionStore.TryGetSession(session.TenantId, recordingServer.Id, out var iSession) &&
            iSession is RecordingSession recordingSession)
        {
            // A null result means the search timed out. The model check is skipped only for Akuvox
            // searches when the option allows it.
            var res = (await recordingSession.Connection.SearchIntercoms(new()
                {
                    Address = ValidateHTTPAddress(request.Address),
                    Username = request.Username,
                    Password = request.Password,
                    Type = request.Type,
                    IgnoreModelCheck = request.Type == IntercomIntegrationType.Akuvox && _intercomOptions.IgnoreAkuvoxModelCheck
                }));
            if (res == null) return await ReturnValidationError("Response to search timed out");
            switch (res.Result)
            {
                case IntercomSearchResult.Success:
                    {
                        foreach (var intercom in res.Intercoms)
                        {
                            // On Windows hosts, an IANA timezone from the device is replaced by
                            // the matching Windows zone id. If the conversion fails, the original
                            // value is kept.
                            if (intercom.Config.ContainsKey("Device.Timezone") && RuntimeInformation.IsOSPlatform(OSPlatform.Windows) && SystemTimeZoneHelper.TryIanaToLocalWindowsId(intercom.Config["Device.Timezone"], out string? localTimezone))
                                intercom.Config["Device.Timezone"] = localTimezone;
                        }
                        return Ok(new GenericListResponse<SearchedIntercom>(res.Intercoms));
                    }
                case IntercomSearchResult.NoResponse:
                    return await ReturnValidationError(request, new ValidationResult("No response at the specified address", new List<string> { nameof(request.Address) }));
                case IntercomSearchResult.InvalidAddress:
                    return await ReturnValidationError(request, new ValidationResult("Invalid address specified", new List<string> { nameof(request.Address) }));
                case IntercomSearchResult.InvalidAuth:
                    return await ReturnValidationError(request, new ValidationResult("Invalid username or password", new List<string> { nameof(request.Username), nameof(request.Password) }));
                case IntercomSearchResult.ServerError:
                    return await ReturnValidationError(request, new ValidationResult($"An error occurred while searching: {res.Error}"));
            }

            // Any search result not matched above falls through to this offline validation error.
            return await ReturnValidationError(request, new ValidationResult(Lang.Validation.RecordingServerOffline, new List<string> { nameof(request.RecordingServerId) }));
        }

        // Reached when no live RecordingSession exists for the server, so discovery cannot run.
        return await ReturnValidationError(request, new ValidationResult("The selected Recording Server is offline.", new List<string> { nameof(request.RecordingServerId) }));
    }
}
