/*
 * Exposes HTTP endpoints for Kaba/Evo locks. Each action first resolves the caller's admin session
 * and uses its tenant id. Calls to the Kaba server read the site and device lists and register
 * devices. The local server turns a device into a door record. The event server pushes lock
 * configuration, reads live door status and runs tenant-wide status refreshes and Evo updates.
 * Door queries are filtered by View_Doors permission and soft-deletion. The credential-status
 * endpoints combine user and lockset visibility queries and pass them to the permission tracker.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using Microsoft.AspNetCore.Http;
using ProtectorNet.Db;
using ProtectorNet.Kaba.DTO.Devices;
using ProtectorNet.Kaba.DTO.Response;
using ProtectorNet.Kaba.LocalServer;
using ProtectorNet.Lang;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Obsidian.Kaba;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebServices;


namespace ProtectorNet.WebAPI.Controllers.KabaService;

/// <summary>
/// Accepts a caller authenticated by any one of the three listed schemes.
/// </summary>
[Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
public class KabaService : SydeRo
{
    /// <summary>
    /// Remote Kaba server calls: site lookup, device listing and device registration.
    /// </summary>
    private readonly IKabaServer _kabaServer;
    /// <summary>
    /// Creates the local door record for a registered Kaba device.
    /// </summary>
    private readonly IKabaLocalServer _kabaLocalServer;
    /// <summary>
    /// Live lock traffic: configuration pushes, device status, bulk status refresh and Evo updates.
    /// </summary>
    private readonly IKabaEventServer _kabaEventServer;
    /// <summary>
    /// Builds the credential-to-door status results that both credential-status endpoints return.
    /// </summary>
    private readonly EvoSaffirePermissionTracker _permissionTracker;

    /// <summary>
    /// The first five dependencies go to the base class; the other four are kept in this
    /// controller's fields.
    /// </summary>
    public KabaService(IKabaServer kabaServer, IMultiTenantConfigurationManager multiTenantConfigurationManager, ITenantDatabaseLocator dbLocator, ILinkingManager linkingManager, IAdminActivityFactory adminActivityFactory, IPrivilegeCache privilegeCache, IKabaLocalServer kabaLocalServer, IKabaEventServer kabaEventServer, EvoSaffirePermissionTracker permissionTracker) : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
    {
        _kabaServer = kabaServer;
        _kabaLocalServer = kabaLocalServer;
        _kabaEventServer = kabaEventServer;
        _permissionTracker = permissionTracker;
    }

    [HttpGet("api/kaba/site")]
    public async Task<IActionResult> GetKabaSite()
    {
        var session = await GetAdminSession();
        // A failed result is returned as a validation error carrying the server's message, and the
        // success payload is returned unchanged.
        var result = await _kabaServer.GetSite(session.TenantId);
        if (!result.IsSuccess)
        {
            return await ReturnValidationError(result.ErrorMessage!);
        }

        var response = result.ResponseObject!;
        return Ok(response);
    }

    [HttpGet("api/kaba/devices")]
    public async Task<IActionResult> GetKabaDevices()
    {
        var session = await GetAdminSession();
        // Returns the tenant's devices as the server reports them, whether or not they are already
        // linked to doors here.
        var result = await _kabaServer.GetAccessDevicesPerSite(session.TenantId);
        if (!result.IsSuccess)
        {
            return await ReturnValidationError(result.ErrorMessage!);
        }

        return Ok(result.ResponseObject);
    }

    [HttpGet("api/kaba/doors/status")]
    public async Task<IActionResult> GetKabaDoorsStatus()
    {
        var session = await GetAdminSession();

        // Begins a tenant-wide door status refresh and returns its first snapshot; clients then
        // poll the progress endpoint with the same tenant, and may call cancel.
        var snapshot = _kabaEventServer.StartRefreshAllDoorStatuses(session.TenantId, session);

        return Ok(snapshot);
    }

    [HttpGet("api/kaba/doors/status/progress")]
    public async Task<IActionResult> GetKabaDoorsStatusProgress()
    {
        var session = await GetAdminSession();

        // Only reads the refresh state kept for this tenant and never starts a refresh.
        var snapshot = _kabaEventServer.GetRefreshState(session.TenantId);

        return Ok(snapshot);
    }

    [HttpPost("api/kaba/doors/status/cancel")]
    [IgnoreLicenseRequestFilter]
    public async Task<IActionResult> CancelKabaDoorsStatus()
    {
        var session = await GetAdminSession();
        // Stops the refresh for this tenant only; the response is always an empty 200.
        _kabaEventServer.CancelRefreshAllDoorStatuses(session.TenantId);
        return Ok();
    }

    [HttpGet("api/kaba/existingDoors")]
    public async Task<IActionResult> GetExistingKabaDoors([FromQuery] GenericPagedRequest<Door> request = null, CancellationToken ct = default)
    {
        var session = await GetAdminSession();
        using var db = await GetDb();
        // The optional client filter applies after permission and soft-delete filtering, so it can
        // only narrow the visible doors; only Door rows cast to EvoSaffireLockset with a Kaba
        // device id remain.
        var query = ServiceExtensionHelpers.OptionalFilter(db.AllDoors.AsNoTracking().FilterSoftDeleted()
                    .FilterDevicesByPermission<DoorBase, HardwarePanel>(session, Permissions.View_Doors), request.Filter)
            .Where(t => t is Door).Select(a => (EvoSaffireLockset)a)
            .Where(g => g.KabaEvoDeviceId != null);
        // Without a client sort the page is ordered by Name ascending.
        var pagedResult = await DefaultPagedResponse<Door>(query, request, ct,
            new OrderByDefinition(OrderByDirection.Ascending, "Name"));


        return Ok(pagedResult);
    }

    [HttpGet("api/kaba/door/{id}")]
    public async Task<IActionResult> GetKabaDoor([FromRoute] int id)
    {
        var session = await GetAdminSession();
        using var db = await GetDb();
        // Projects straight into the DTO: ReaderId comes from the inside reader and PartitionId
        // from the parent panel.
        var result = await db.EvoSaffireLocksets.Include(e => e.ParentPanel).ThenInclude(e => e.Site)
            .FilterDevicesByPermission<EvoSaffireLockset, HardwarePanel>(session, Permissions.View_Doors)
            .FilterSoftDeleted()
            .Where(e => e.Id == id && e is EvoSaffireLockset)
            .Select(e => e as EvoSaffireLockset)
            .Select(a => new KabaDoorDTO
            {
                Name = a.Name,
                Id = a.Id,
                AutoRelockTime = a.AutoRelockTime,
                OneTouchRelock = a.OneTouchRelock,
                KeyCodeEnabled = a.KeyCodeEnabled,
                Volume = a.Volume,
                ReaderId = a.InsideReaderId,
                PartitionId = a.ParentPanel.PartitionId,
                AutoRelockEnabled = a.AutoRelockEnabled,
                CameraIntegratorId = a.CameraIntegratorId
                
            }).FirstOrDefaultAsync();
        if (result == null)
        {
            // A door that does not exist, is soft-deleted or is outside the caller's View_Doors
            // scope all give the same not-found response.
            return ReturnNotFoundError(nameof(id), id);
        }

        return Ok(result);
    }


    [HttpGet("api/kaba/door/{id}/status")]
    public async Task<IActionResult> GetKabaDoorStatus([FromRoute] int id)
    {
        var session = await GetAdminSession();
        using var db = await GetDb();
        // Loads the full lockset with its panel and site, because the event server is given the
        // entity itself rather than just its id.
        var door = await db.EvoSaffireLocksets.Include(e => e.ParentPanel).ThenInclude(e => e.Site)
            .FilterDevicesByPermission<EvoSaffireLockset, HardwarePanel>(session, Permissions.View_Doors)
            .FilterSoftDeleted()
            .Where(e => e.Id == id && e is EvoSaffireLockset)
            .Select(a => a as EvoSaffireLockset).FirstOrDefaultAsync();
        if (door == null)
        {
            return ReturnNotFoundError(nameof(id), id);
        }

        var result = await _kabaEventServer.GetDeviceStatus(session.TenantId, door);

        // A door that exists locally but has no status from the event server also gives not-found,
        // keyed by the same id.
        if (result == null)
        {
            return ReturnNotFoundError(nameof(id), id);
        }

        return Ok(result);
    }


    [HttpPost("api/kaba/addDoor")]
    public async Task<IActionResult> AddDoor([FromBody] AddKabaDoor request)
    {
        var session = await GetAdminSession();
        using var db = await GetDb();

        // The same Kaba device id cannot back two non-soft-deleted doors; this check runs before
        // anything is sent to the Kaba server.
        var existingDoor = await db.EvoSaffireLocksets.FilterSoftDeleted()
            .Where(e => e.KabaEvoDeviceId == request.DeviceId).FirstOrDefaultAsync();
        if (existingDoor != null)
        {
            return await ReturnValidationError(Validation.DoorWithDeviceIdAlreadyExists);
        }

        // Registers the device on the Kaba side first; a refusal there stops the request before
        // any local record is created.
        var kabaResponse = await _kabaServer.AddOdysseyDevice(session.TenantId, request.DeviceId);
        if (!kabaResponse.IsSuccess)
        {
            return await ReturnValidationError(kabaResponse.ErrorMessage!);
        }

        // The site's time zone is needed for the configuration push below.
        var site = await db.Sites.Where(e => e.Id == request.SiteId).FirstOrDefaultAsync();
        if (site == null)
        {
            return await ReturnValidationError(Validation.SiteNotFound);
        }

        // Creates the door locally from the request's name, description, partition and site.
        var newDoor = await _kabaLocalServer.AddKabaDeviceAsDoor(session.TenantId, request.DeviceId, request.Name,
            request.Description, request.PartitionId, request.SiteId);

        // By now AddOdysseyDevice and AddKabaDeviceAsDoor have already run and nothing undoes
        // them, so a failure here carries the LockAddedButUpdateIssue prefix.
        var resp = await _kabaEventServer.SendDeviceConfiguration(session.TenantId, newDoor, site.TimeZone);
        if (!resp.IsSuccess)
        {
            return await ReturnValidationError($"{Validation.LockAddedButUpdateIssue}: {resp.ErrorMessage} ");
        }

        return Ok("success");
    }


    [HttpPut("api/kaba/updateDoor/{id}")]
    public async Task<IActionResult> UpdateDoor([FromRoute] int id, [FromBody] UpdateKabaDoor request)
    {
        var session = await GetAdminSession();
        using var db = await GetDb();
        var door = await db.EvoSaffireLocksets.Include(e => e.ParentPanel).ThenInclude(e => e.Site)
            .FilterDevicesByPermission<EvoSaffireLockset, HardwarePanel>(session, Permissions.View_Doors)
            .FilterSoftDeleted()
            .Where(e => e.Id == id && e is EvoSaffireLockset)
            .Select(a => a as EvoSaffireLockset).FirstOrDefaultAsync();
        if (door == null)
        {
            return ReturnNotFoundError(nameof(id), id);
        }

        // The range is inclusive: 5 and 60 pass, while 4 or 61 are rejected before any field
        // changes.
        if (request.AutoRelockTime < 5 || request.AutoRelockTime > 60)
        {
            return await ReturnValidationError(Validation.AutorelockEvoLocksExceeded);
        }

        // Set when any pushed setting differs from the request; if nothing differs, nothing is
        // sent and nothing is saved.
        var doSend = false;
        if (door.Name != request.Name)
        {
            door.Name = request.Name;
            doSend = true;
        }

        if (door.AutoRelockTime != request.AutoRelockTime)
        {
            door.AutoRelockTime = request.AutoRelockTime;
            doSend = true;
        }


        if (door.KeyCodeEnabled != request.KeyCodeEnabled)
        {
            door.KeyCodeEnabled = request.KeyCodeEnabled;
            doSend = true;
        }

        if (door.Volume != request.Volume)
        {
            door.Volume = request.Volume;
            doSend = true;
        }

        if (door.OneTouchRelock != request.OneTouchRelock)
        {
            door.OneTouchRelock = request.OneTouchRelock;
            doSend = true;
        }


        if (door.AutoRelockEnabled != request.AutoRelockEnabled)
        {
            door.AutoRelockEnabled = request.AutoRelockEnabled;
            doSend = true;
        }

        if (doSend)
        {
            // The configuration goes to the lock before saving, so if the push fails the edited
            // tracked entity is never saved and the database keeps the old values.
            var resp = await _kabaEventServer.SendDeviceConfiguration(session.TenantId, door, door.ParentPanel.Site.TimeZone);
            if (!resp.IsSuccess)
            {
                return await ReturnValidationError($"{resp.ErrorMessage} ");
            }

            // Runs only after a successful push, so the stored settings match what the lock
            // accepted.
            await db.SaveChangesAsync();
        }

        return Ok("success");
    }


    [HttpGet("api/kaba/devices/unlinked")]
    public async Task<IActionResult> GetUnlinkedKabaDevices()
    {
        var session = await GetAdminSession();
        using var db = await GetDb();
        var result = await _kabaServer.GetAccessDevicesPerSite(session.TenantId);
        if (!result.IsSuccess)
        {
            return await ReturnValidationError(result.ErrorMessage!);
        }

        var devices = result.ResponseObject;
        // With no payload an empty list is returned, not an error.
        if (devices == null)
        {
            return Ok(new List<KabaDeviceShort>());
        }


        var kabaDevices = devices.Devices.ToList();

        // Collects the device ids already used by non-soft-deleted locksets.
        var existingKabaDevices = await db.EvoSaffireLocksets.FilterSoftDeleted().Where(e => e.KabaEvoDeviceId != null)
            .Select(e => e.KabaEvoDeviceId!).ToListAsync();

        

        // Keeps the server's devices whose Id is not linked, for example server devices A, B, C
        // with B already linked return A and C.
        var unlinkedDevices = kabaDevices
            .Where(e => !existingKabaDevices.Any(f => f == e.Id)).ToList();

        return Ok(unlinkedDevices);
    }


    [HttpPost("api/kaba/evo/update")]
    [HttpPost("api/kaba/evo/update/{id}")]
    [IgnoreLicenseRequestFilter]
    public async Task<IActionResult> EvoUpdate([FromRoute] int? id)
    {
        var session = await GetAdminSession();
        // Acts as a per-tenant gate; if it refuses, a plain 400 with its message is returned and
        // no update runs.
        var check = _kabaEventServer.TryBeginEvoUpdate(session.TenantId);
        if (!check.IsSuccess)
        {
            return BadRequest(check.ErrorMessage);
        }

        // Both routes reach this call; the bare route passes a null id.
        var res = await _kabaEventServer.UpdateKabaEvoDoors(session.TenantId, session, id);
        return Ok(res);
    }


    [HttpGet("/api/Kaba/Evo/Users/{userId}/CredentialStatus")]
    [RequiresAccessToAnyPartition(Permissions.View_Users)]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<List<EvoSaffireCredentialStatus>>> GetEvoCredentialStatus(
        [FromRoute] int userId, CancellationToken cancellationToken)
    {
        using var db = await GetDb();
        var session = await GetAdminSession();

        // Finds the user only through the customer's non-soft-deleted partitions, filtered by the
        // caller's View_Users permission and the user's own soft-delete flag.
        var userVisible = await db.Partitions
            .BindCustomer(session.CustomerId)
            .FilterSoftDeleted()
            .SelectMany(p => p.Users)
            .FilterActorByPermission(session, e => e.PartitionId, e => e.UserId, Permissions.View_Users)
            .Select(e => e.User)
            .FilterSoftDeleted()
            .AnyAsync(u => u.Id == userId, cancellationToken);

        if (!userVisible)
        {
            // A user who exists but is outside the caller's scope gets the same 404 as a missing
            // id.
            return ReturnNotFoundError(nameof(userId), userId);
        }

        // Only non-soft-deleted cards of this user that carry a Kaba credential id are considered;
        // a user with no such card gives an empty id list.
        var credentialIds = await db.Cards
            .FilterSoftDeleted()
            .Where(c => c.UserId == userId && c.KabaCredentialId != null)
            .Select(c => c.KabaCredentialId!)
            .ToListAsync(cancellationToken);

        // Kept as a query rather than loaded, so the permission tracker can combine it with its
        // own database query.
        var visibleLocksets = db.EvoSaffireLocksets
            .FilterDevicesByPermission<EvoSaffireLockset, HardwarePanel>(session, Permissions.View_Doors)
            .OfType<EvoSaffireLockset>();

        var statuses = await _permissionTracker.GetCredentialStatusesAsync(
            db, visibleLocksets, credentialIds, cancellationToken);

        return Ok(statuses);
    }

    [HttpGet("/api/Kaba/Evo/CredentialStatus")]
    [RequiresAccessToAnyPartition(Permissions.View_Users)]
    [ProducesResponseType(StatusCodes.Status200OK)]
    public async Task<ActionResult<GenericPagedResponse<EvoSaffireCredentialStatus>>> QueryEvoCredentialStatus(
        [FromQuery] GenericPagedRequest<EvoSaffireCredentialStatus> request, CancellationToken cancellationToken)
    {
        using var db = await GetDb();
        var session = await GetAdminSession();

        // Same visibility rules as the single-user endpoint, but left as an id query so it can be
        // composed into the tracker's query.
        var visibleUserIds = db.Partitions
            .BindCustomer(session.CustomerId)
            .FilterSoftDeleted()
            .SelectMany(p => p.Users)
            .FilterActorByPermission(session, e => e.PartitionId, e => e.UserId, Permissions.View_Users)
            .Select(e => e.User)
            .FilterSoftDeleted()
            .Select(e => e.Id);

        var visibleLocksets = db.EvoSaffireLocksets
            .FilterDevicesByPermission<EvoSaffireLockset, HardwarePanel>(session, Permissions.View_Doors)
            .OfType<EvoSaffireLockset>();

        // The client filter is applied to the tracker's status rows after visibility has been
        // limited to permitted users and locksets.
        var query = _permissionTracker.QueryCredentialStatuses(db, visibleLocksets, visibleUserIds)
            .OptionalFilter(request.Filter);

        // The default order by user, then card, then door gives each row a fixed place, so pages
        // neither repeat nor skip rows.
        var pagedResult = await DefaultPagedResponse(query, request, cancellationToken,
            new OrderByDefinition(OrderByDirection.Ascending, "UserId"),
            new OrderByDefinition(OrderByDirection.Ascending, "CardId"),
            new OrderByDefinition(OrderByDirection.Ascending, "DoorId"));

        return Ok(pagedResult);
    }
}
