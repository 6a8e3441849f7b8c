/*
 * Serves three read-only endpoints for one lock-gateway integration config within the caller's
 * tenant. Every action follows the same steps: it opens the tenant database, gets the admin
 * session, and loads the config by tenant, integration key and id. If no config matches, it
 * returns not found before contacting the vendor, and it always disposes the database in a finally
 * block. The lockset listing combines the vendor's live lock list with stored device rows, their
 * active door links and cached runtime status, and gives each lock a status and a suggested
 * action. Topology is delegated to the reloader unless the cached gateway snapshot says the
 * gateway is offline. Timezones come from a port obtained through ResolvePortAsync.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.FeatureManagement.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.DateHelpers;
using ProtectorNet.Licensing;
using ProtectorNet.Lockset.Abstract;
using ProtectorNet.Lockset.Abstract.Configuration;
using ProtectorNet.Lockset.Abstract.Exceptions;
using ProtectorNet.Lockset.Abstract.Gateways;
using ProtectorNet.Lockset.Abstract.Recipes;
using ProtectorNet.Lockset.Abstract.Repositories;
using ProtectorNet.Lockset.Abstract.Status;
using ProtectorNet.Lockset.IntegrationEngine.Abstractions.Repositories;
using ProtectorNet.Lockset.IntegrationEngine.Registry;
using ProtectorNet.Lockset.IntegrationEngine.Workflow;
using ProtectorNet.Lockset.IntegrationEngine.Workflow.Recipes;
using ProtectorNet.Lockset.IntegrationWorker.Hosting;
using ProtectorNet.Lockset.IntegrationWorker.Status;
using ProtectorNet.Controllers;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.LocksetService;

[Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
[FeatureGate(VendorFeatureFlags.EPlex)]
public partial class LocksetIntegrationDeviceController : SydeRo
{
    /// <summary>
    /// Maps an integration key to its registration, whose descriptor tells whether gateways are
    /// supported and supplies the gateway port factory.
    /// </summary>
    private readonly LocksetIntegrationResolver _resolver;
    private readonly DefaultProvisioningRecipe _recipe;
    private readonly IEnumerable<IDeleteGatewayRecipe> _vendorDeleteGatewayRecipes;
    private readonly LocksetWorkflowOrchestrator _orchestrator;
    private readonly IServiceScopeFactory _scopeFactory;
    private readonly ILocksetIntegrationContextFactory _locksetIntegrationContextFactory;
    private readonly IIntegrationConfigRepository _configRepo;
    private readonly IIntegrationDeviceRepository _deviceRepo;
    private readonly IIntegrationEntityLinkRepository _entityLinkRepository;
    private readonly ICoreDoorRepository _coreDoorRepository;
    private readonly IStatusTracker _statusTracker;
    /// <summary>
    /// Holds cached gateway and lock snapshots keyed by tenant, integration key and a trimmed,
    /// upper-cased external id, so every lookup below normalizes the id the same way first.
    /// </summary>
    private readonly LocksetIntegrationStatusStore _locksetIntegrationStatusStore;
    private readonly ITimeProvider _timeProvider;
    /// <summary>
    /// Config JSON may be stored encrypted or as plain text, so the actions decrypt only when
    /// IsEncrypted says so and otherwise use the stored text unchanged.
    /// </summary>
    private readonly LocksetConfigJsonCrypto _crypto;
    private readonly ILicenseDirector _licenseDirector;
    private readonly ILicenseCalculator _licenseCalculator;
    private readonly ILocksetConfigureStarter _configureStarter;
    private readonly ILogger<LocksetIntegrationDeviceController> _logger;
    private readonly ILocksetSessionManager _sessionManager;
    private readonly LocksetJobChannel _jobChannel;
    private readonly IPanelDataManager _panelDataManager;
    private readonly ILocksetGatewayOwnership _gatewayOwnership;
    private readonly ILocksetTopologyReloader _topologyReloader;

    /// <summary>
    /// The first five parameters go to SydeRo, and the rest are stored in fields for use by
    /// the actions.
    /// </summary>
    public LocksetIntegrationDeviceController(
        IMultiTenantConfigurationManager multiTenantConfigurationManager,
        MultiTenant.Database.ITenantDatabaseLocator dbLocator,
        ILinkingManager linkingManager,
        IAdminActivityFactory adminActivityFactory,
        IPrivilegeCache privilegeCache,
        IServiceScopeFactory scopeFactory,
        ILocksetIntegrationContextFactory locksetIntegrationContextFactory,
        IIntegrationConfigRepository configRepo,
        IIntegrationDeviceRepository deviceRepo,
        LocksetIntegrationResolver resolver,
        DefaultProvisioningRecipe recipe,
        LocksetWorkflowOrchestrator orchestrator,
        IIntegrationEntityLinkRepository entityLinkRepository,
        ICoreDoorRepository coreDoorRepository,
        IStatusTracker statusTracker,
        IDeviceFeatureCache featureCache,
        ITimeProvider timeProvider,
        LocksetIntegrationStatusStore locksetIntegrationStatusStore,
        LocksetConfigJsonCrypto crypto,
        ILicenseDirector licenseDirector,
        ILicenseCalculator licenseCalculator,
        ILocksetConfigureStarter configureStarter,
        ILogger<LocksetIntegrationDeviceController> logger,
        ILocksetSessionManager sessionManager,
        LocksetJobChannel jobChannel,
        IPanelDataManager panelDataManager,
        ILocksetGatewayOwnership gatewayOwnership,
        ILocksetTopologyReloader topologyReloader)
        : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
    {
        _topologyReloader = topologyReloader;
        _resolver = resolver;
        _recipe = recipe;
        _orchestrator = orchestrator;
        _scopeFactory = scopeFactory;
        _locksetIntegrationContextFactory = locksetIntegrationContextFactory;
        _configRepo = configRepo;
        _deviceRepo = deviceRepo;
        _entityLinkRepository = entityLinkRepository;
        _coreDoorRepository = coreDoorRepository;
        _statusTracker = statusTracker;
        _locksetIntegrationStatusStore = locksetIntegrationStatusStore;
        _timeProvider = timeProvider;
        _crypto = crypto;
        _licenseDirector = licenseDirector;
        _licenseCalculator = licenseCalculator;
        _configureStarter = configureStarter;
        _logger = logger;
        _sessionManager = sessionManager;
        _jobChannel = jobChannel;
        _panelDataManager = panelDataManager;
        _gatewayOwnership = gatewayOwnership;
    }

    /// <summary>
    /// Builds one row per vendor lock plus extra rows for locally linked locks the vendor no longer
    /// reports, then pages and sorts the combined list.
    /// </summary>
    [HttpGet("/api/LocksetIntegration/{integrationKey}/{integrationId}/Gateways/{externalGatewayId}/Locksets")]
    public async Task<IActionResult> GetGatewayLocksets(
        [FromRoute] string integrationKey,
        [FromRoute] int integrationId,
        [FromRoute] string externalGatewayId,
        [FromQuery] GenericPagedRequest<LocksetResponse>? request = null,
        CancellationToken ct = default(CancellationToken))
    {
        // The context is obtained before the try block, so the finally block below disposes it on
        // every return path, including the early not-found and 410 responses.
        MainDatabaseContext db = await GetDb();
        try
        {
            HCCustomSession session = await GetAdminSession();
            LocksetIntegrationConfig config = await _configRepo.GetByIdAsync(session.TenantId, db, integrationKey, integrationId, ct);
            if (config == null) return BaseController.ReturnNotFoundError("integrationKey", integrationKey);

            // Only this decrypted copy is passed to the vendor call; the query context further
            // down receives ConfigJson in the stored form as loaded.
            var localConfigJson = _crypto.IsEncrypted(config.ConfigJson) ? _crypto.Decrypt(config.ConfigJson) : config.ConfigJson;

            // All non-soft-deleted doors are loaded once, so each door lookup while building rows
            // is a dictionary hit rather than a query; a link to a soft-deleted door therefore
            // finds no door.
            var doorsWithPermission = await db.Doors.FilterSoftDeleted().ToListAsync(ct);
            var doorsById = doorsWithPermission.ToDictionary(d => d.Id, d => d);

            using IServiceScope scope = _scopeFactory.CreateScope();
            // The gateway port and the query context are both created from this scope's provider,
            // and the scope is disposed when the action returns.
            IServiceProvider sp = scope.ServiceProvider;
            var key = IntegrationKey.From(integrationKey);
            var reg = _resolver.Resolve(key);
            var desc = reg.Descriptor;

            // The descriptor needs both a port factory and the SupportsGateways capability; if
            // either is missing the request is rejected before the vendor is contacted.
            if (desc.GatewayPortFactory is null || !desc.Capabilities.SupportsGateways)
                return BadRequest($"Integration '{integrationKey}' does not support gateways.");

            var ctx = _locksetIntegrationContextFactory.CreateForQuery(sp, key);
            ctx.TenantId = session.TenantId;
            ctx.CustomerId = config.CustomerId;
            ctx.SiteId = config.SiteId;
            ctx.PartitionId = config.PartitionId;
            ctx.ConfigJson = config.ConfigJson;
            ctx.ExternalSiteId = config.ExternalSiteId;

            var gatewayPort = desc.GatewayPortFactory(sp);
            IReadOnlyList<ExternalLocksetDto> externalLocksets;
            try
            {
                // The vendor result is materialized once so it can be enumerated both for the id
                // set and for the row loop.
                externalLocksets = (await gatewayPort.ListGatewayLocksetsAsync(externalGatewayId, config.Id, localConfigJson, ct)).ToList();
            }
            catch (VendorSiteNotFoundException vex)
            {
                // 410 Gone tells the client that the vendor no longer knows the site and gives the
                // DELETE route for removing this config.
                return StatusCode(410, new
                {
                    ErrorCode = "VENDOR_SITE_NOT_FOUND",
                    Message = vex.Message,
                    Action = "DELETE_CONFIG",
                    Detail = $"To remove this integration, call DELETE api/lockset-integrations/{integrationKey}/configs/{config.Id}"
                });
            }
            // Uses the default ordinal, case-sensitive comparer, so a stored id "ab12" does not
            // match a vendor id "AB12" in the missing-lock check.
            var externalIds = new HashSet<string>(externalLocksets.Select(x => x.ExternalId));

            // Get runtime status for these locks
            var lockSnapshots = _locksetIntegrationStatusStore.GetLocks(session.TenantId, key, externalGatewayId.Trim().ToUpperInvariant())
                                    .ToDictionary(s => s.LockId, s => s);

            // Soft-deleted devices and entity types other than Lockset are excluded, and the query
            // spans every gateway under this config.
            var allDevices = await db.LocksetIntegrationDevices
                .AsNoTracking()
                .Where(d => d.DeletedOn == null && d.IntegrationConfigId == config.Id && d.EntityType == "Lockset")
                .ToListAsync(ct);

            var deviceIds = allDevices.Select(d => d.Id).ToList();
            // A link counts as active only while UnlinkedAt is null; deviceIds.Contains is
            // translated into a set-membership condition in the query.
            var activeDoorLinks = await db.LocksetIntegrationDeviceLinks
                .Where(l => deviceIds.Contains(l.IntegrationDeviceId) && l.LocalEntityType == "Door" && l.UnlinkedAt == null)
                .ToListAsync(ct);
            // If a device has several active door links, the first one in query result order is
            // used.
            var doorIdByDeviceId = activeDoorLinks
                .GroupBy(l => l.IntegrationDeviceId)
                .ToDictionary(g => g.Key, g => g.First().LocalEntityId);

            // Several device rows can share one external id, so one representative is chosen: a
            // row with a door link first, then one with a parent gateway, then the lowest Id.
            // Example: rows 4 (no link, no parent) and 7 (no link, parent set) give 7; if row 4
            // had a door link, row 4 would win.
            var deviceByExternalId = allDevices
                .Where(d => !string.IsNullOrWhiteSpace(d.ExternalEntityId))
                .GroupBy(d => d.ExternalEntityId!)
                .ToDictionary(g => g.Key, g => g
                      .OrderByDescending(d => doorIdByDeviceId.ContainsKey(d.Id))
                      .ThenByDescending(d => d.ParentExternalEntityId != null)
                      .ThenBy(d => d.Id)
                      .First());

            // Compares the parent id with the route value exactly, without the trim and
            // upper-casing used for the status lookup.
            var devices = deviceByExternalId.Values.Where(d => d.ParentExternalEntityId == externalGatewayId).ToList();

            var result = new List<LocksetResponse>();
            // Each vendor lock becomes Synced with no suggested action when its representative
            // device links to an existing door; otherwise it becomes Discovered with AddAsDoor.
            foreach (var l in externalLocksets)
            {
                deviceByExternalId.TryGetValue(l.ExternalId, out var device);
                Door? door = null;
                if (device != null && doorIdByDeviceId.TryGetValue(device.Id, out var doorId))
                    doorsById.TryGetValue(doorId, out door);

                var existsAsDoor = door != null;
                // A null ExternalId is looked up under the empty string, and a lock with no
                // snapshot is reported as offline.
                lockSnapshots.TryGetValue(l.ExternalId?.Trim().ToUpperInvariant() ?? "", out var lockSnapshot);

                result.Add(new LocksetResponse
                {
                    IntegrationKey = integrationKey,
                    ExternalGatewayId = externalGatewayId,
                    ExternalLocksetId = l.ExternalId,
                    Name = l.Name,
                    Accepted = l.IsAccepted,
                    ExistsInIntegration = true,
                    ExistsAsDoor = existsAsDoor,
                    DoorId = door?.Id,
                    DoorName = door?.Name,
                    InSystem = existsAsDoor,
                    IsOnline = lockSnapshot?.IsOnline ?? false,
                    Status = existsAsDoor ? LocksetStatuses.Active : LocksetStatuses.Discovered,
                    SuggestedAction = existsAsDoor ? "None" : "AddAsDoor"
                });
            }

            // Adds Missing rows for devices under this gateway that the vendor did not list; only
            // devices still linked to a non-deleted door are included, and all others are skipped
            // without a row.
            foreach (var device in devices)
            {
                if (string.IsNullOrWhiteSpace(device.ExternalEntityId)) continue;
                if (externalIds.Contains(device.ExternalEntityId)) continue;

                if (!doorIdByDeviceId.TryGetValue(device.Id, out var doorId)) continue;
                if (!doorsById.TryGetValue(doorId, out var door)) continue;

                result.Add(new LocksetResponse
                {
                    IntegrationKey = integrationKey,
                    ExternalGatewayId = externalGatewayId,
                    ExternalLocksetId = device.ExternalEntityId,
                    Name = door.Name,
                    Accepted = false,
                    ExistsInIntegration = false,
                    ExistsAsDoor = true,
                    DoorId = door.Id,
                    DoorName = door.Name,
                    InSystem = true,
                    Status = LocksetStatuses.Missing,
                    SuggestedAction = "ReviewMissing"
                });
            }

            // Paging and ordering run in memory over the combined list; when the request gives no
            // order, rows are sorted by Name ascending.
            return Ok(await DefaultPagedResponse(result.AsQueryable(), request, ct, new OrderByDefinition(OrderByDirection.Ascending, nameof(LocksetResponse.Name))));
        }
        finally
        {
            // Disposes the context synchronously through IDisposable, whichever path left the try
            // block.
            if (db != null) ((IDisposable)db).Dispose();
        }
    }

    /// <summary>
    /// Returns the gateway's reloaded device layout, 204 when the cached snapshot marks the gateway
    /// offline, 404 when the reloader finds nothing, or 400 when the reload fails.
    /// </summary>
    [HttpGet("/api/LocksetIntegration/{integrationKey}/{integrationId}/Gateways/{externalGatewayId}/Topology")]
    public async Task<IActionResult> GetGatewayTopology(
        [FromRoute] string integrationKey,
        [FromRoute] int integrationId,
        [FromRoute] string externalGatewayId,
        CancellationToken ct = default)
    {
        MainDatabaseContext db = await GetDb();
        try
        {
            HCCustomSession session = await GetAdminSession();
            LocksetIntegrationConfig config = await _configRepo.GetByIdAsync(session.TenantId, db, integrationKey, integrationId, ct);
            if (config == null)
            {
                return BaseController.ReturnNotFoundError("integrationId", integrationId);
            }

            var key = IntegrationKey.From(integrationKey);
            var gatewaySnapshot = _locksetIntegrationStatusStore.GetGateway(
                 session.TenantId,
                 key,
                 externalGatewayId.Trim().ToUpperInvariant());

            // Only a snapshot that explicitly reports offline short-circuits; when there is no
            // snapshot at all, the reload is still attempted.
            if (gatewaySnapshot != null && !gatewaySnapshot.IsOnline)
            {
                return NoContent();
            }

            try
            {
                // No preloaded doors are passed, and a null result is treated as an unknown
                // gateway id.
                var topology = await _topologyReloader.ReloadGatewayAsync(
                    session.TenantId,
                    db,
                    config,
                    externalGatewayId,
                    doors: null,
                    ct: ct);

                if (topology == null)
                {
                    return BaseController.ReturnNotFoundError("externalGatewayId", externalGatewayId);
                }

                return Ok(topology);
            }
            catch (Exception ex)
            {
                // Every exception from the reload is logged with the gateway id and returned as
                // 400 carrying the exception message.
                _logger.LogError("Gateway topology reload failed: {Reason}. GatewayId={GwId}",
                    ex.Message, externalGatewayId);
                return BadRequest(ex.Message);
            }
        }
        finally
        {
            if (db is not null)
            {
                // This action disposes the context asynchronously, while the other two dispose it
                // synchronously.
                await db.DisposeAsync();
            }
        }
    }
    /// <summary>
    /// Fetches the vendor's time schedules for a config and maps failures to either a 401 response
    /// or a 400 response.
    /// </summary>
    [HttpGet("/api/LocksetIntegration/{integrationKey}/{integrationId}/Timezones")]
    public async Task<IActionResult> GetDormaTimezones(
        [FromRoute] string integrationKey,
        [FromRoute] int integrationId,
        CancellationToken ct = default(CancellationToken))
    {
        MainDatabaseContext db = await GetDb();
        HCCustomSession session;
        LocksetIntegrationConfig? config;
        string localConfigJson;
        try
        {
            session = await GetAdminSession();
            config = await _configRepo.GetByIdAsync(session.TenantId, db, integrationKey, integrationId, ct);
            if (config == null) return BaseController.ReturnNotFoundError("integrationId", integrationId);
            localConfigJson = _crypto.IsEncrypted(config.ConfigJson) ? _crypto.Decrypt(config.ConfigJson) : config.ConfigJson;

            try
            {
                // The tuple's env value is not read here; only the port is used for the call.
                var (port, env) = await ResolvePortAsync(integrationKey, config, _scopeFactory, _resolver, _locksetIntegrationContextFactory, session);
                IReadOnlyList<DormaTimezoneDto> timezones = await port.GetTimezonesAsync(config.Id, localConfigJson, ct);
                return base.Ok(timezones);
            }
            catch (Exception ex)
            {
                // Failures are classified by message text alone: a message containing "401" or
                // "Unauthorized" becomes 401 with a hint about connection settings, and any other
                // failure is logged and returned as 400 carrying the exception message.
                if (ex.Message.Contains("401") || ex.Message.Contains("Unauthorized")) return base.Unauthorized(new { message = "Unauthorized — Please check your connection settings (Base URL, Client ID, Client Secret)." });
                _logger.LogError(ex, "Timezone fetch failed: {Reason}. IntegrationId={IntegrationId}",
                    ex.Message, integrationId);
                return BadRequest(ex.Message);
            }
        }
        finally
        {
            // Disposal happens here even when the 401 or 400 response is returned from the
            // catch block.
            if (db != null) ((IDisposable)db).Dispose();
        }
    }
}
