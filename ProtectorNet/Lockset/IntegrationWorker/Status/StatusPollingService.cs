/*
 * Runs a one-time startup pass for lockset status and then returns. ExecuteAsync maps status
 * requesters by integration key and runs MarkAllOfflineAsync first, which also records which
 * tenants have an enabled integration. Unless SkipInitialStatusLoad is set,
 * SeedAndRequestLockStatusAsync then goes through each tenant. Per tenant it restores door
 * schedules into badge entities, asks the vendor for each lock's status, and reloads the tenant's
 * gateway topology with the same database context and door list. No polling loop follows; the
 * final log line states that gateway status is event-driven from then on.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Controllers.Gen1.Status;
using ProtectorNet.Controllers.Gen1.Status.Enums;
using ProtectorNet.DateHelpers;
using ProtectorNet.Lockset.Abstract;
using ProtectorNet.Lockset.Abstract.Configuration;
using ProtectorNet.Lockset.IntegrationEngine.Registry;
using ProtectorNet.Lockset.IntegrationEngine.Workflow;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.Utilities;
using System.Collections.Concurrent;

namespace ProtectorNet.Lockset.IntegrationWorker.Status;

public sealed partial class StatusPollingService : BackgroundService, ILocksetTopologyReloader
{
    private readonly ILogger<StatusPollingService> _logger;
    private readonly IEnumerable<IStatusRequester> _requesters;
    private readonly LocksetIntegrationStatusStore _store;
    private readonly IMultiTenantConfigurationManager _tenantMgr;
    private readonly ITenantDatabaseLocator _dbLocator;
    private readonly IStatusTracker _statusTracker;
    private readonly ITimeProvider _timeProvider;
    private readonly IDeviceFeatureCache _featureCache;
    private readonly IDoorScheduleResolver _scheduleResolver;
    private readonly IServiceScopeFactory _scopeFactory;
    private readonly LocksetIntegrationResolver _integrationResolver;
    private readonly ILocksetIntegrationContextFactory _contextFactory;
    private readonly LocksetConfigJsonCrypto _crypto;
    private readonly IOptionsMonitor<LocksetIntegrationOptions> _options;
    /// <summary>
    /// Tenant id to whether it has an enabled lockset integration, written by MarkAllOfflineAsync;
    /// a missing entry means unknown and does not cause a skip.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, bool> _tenantsWithIntegration = new();

    public StatusPollingService(
        ILogger<StatusPollingService> logger,
        IEnumerable<IStatusRequester> requesters,
        LocksetIntegrationStatusStore store,
        IMultiTenantConfigurationManager tenantMgr,
        ITenantDatabaseLocator dbLocator,
        IStatusTracker statusTracker,
        ITimeProvider timeProvider,
        IDeviceFeatureCache featureCache,
        IDoorScheduleResolver scheduleResolver,
        IServiceScopeFactory scopeFactory,
        LocksetIntegrationResolver integrationResolver,
        ILocksetIntegrationContextFactory contextFactory,
        LocksetConfigJsonCrypto crypto,
        IOptionsMonitor<LocksetIntegrationOptions> options)
    {
        _options = options;
        _logger = logger;
        _requesters = requesters;
        _store = store;
        _tenantMgr = tenantMgr;
        _dbLocator = dbLocator;
        _statusTracker = statusTracker;
        _timeProvider = timeProvider;
        _featureCache = featureCache;
        _scheduleResolver = scheduleResolver;
        _scopeFactory = scopeFactory;
        _integrationResolver = integrationResolver;
        _contextFactory = contextFactory;
        _crypto = crypto;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        // ToDictionary throws if two requesters share an integration key, which would end
        // ExecuteAsync before anything is marked offline.
        var requesterMap = _requesters.ToDictionary(r => r.IntegrationKey);
        _logger.LogInformation("Lockset Integration - StatusPollingService started. Requesters={Count}", requesterMap.Count);

        // This must run before seeding, because seeding reads the integration flags it writes;
        // without them every tenant's database would be queried.
        await MarkAllOfflineAsync(stoppingToken);

        // The option is read once through CurrentValue, so its value at startup decides whether
        // the seeding pass runs at all.
        if (!_options.CurrentValue.SkipInitialStatusLoad)
            await SeedAndRequestLockStatusAsync(requesterMap, stoppingToken);

        _logger.LogInformation("Lockset Integration - StatusPollingService startup complete. Gateway status is now event-driven.");
    }

    /// <summary>
    /// Restores the persisted per-lock schedule to each badge's DoorStatusEntity and requests the
    /// vendor lock status once per door at startup, then reloads the tenant's gateway topology.
    /// Each door is isolated; one failure must not abort the whole startup pass.
    /// </summary>
    private async Task SeedAndRequestLockStatusAsync(
        Dictionary<IntegrationKey, IStatusRequester> requesterMap,
        CancellationToken ct)
    {
        foreach (var tenant in _tenantMgr.GetEnabledTenants())
        {
            if (ct.IsCancellationRequested) break;

            try
            {
                // Only tenants known to have no enabled integration are skipped; tenants missing
                // from the map are still processed.
                if (_tenantsWithIntegration.TryGetValue(tenant.Id, out var hasIntegration) && !hasIntegration)
                    continue;

                // The context lives for the whole tenant iteration, because ReloadTenantAsync
                // below reuses it after the door loop.
                using var db = await _dbLocator.LocateDatabase(tenant.Id);

                // Gate on config presence only, so doors without a vendor ExternalDeviceId
                // still get their schedule seeded.
                var doors = await db.LocksetIntegrationDoors.FilterSoftDeleted()
                    .Include(d => d.IntegrationConfig)
                    .Include(d => d.ParentPanel)
                    .Where(d => d.IntegrationConfig.IsEnabled)
                    .ToListAsync(ct);

                var seeded = 0;
                var requested = 0;

                foreach (var door in doors)
                {
                    // Returning rather than breaking exits the whole method, skipping the summary
                    // log and topology reload for this tenant and all later ones.
                    if (ct.IsCancellationRequested) return;
                    // Doors without a parent panel get neither a schedule nor a vendor request,
                    // yet they are still counted in the total and passed to the topology reload.
                    if (door.ParentPanel is null)
                        continue;

                    try
                    {
                        // The schedule is resolved before any entity is touched, so a failure here
                        // skips the door without leaving a half-seeded badge.
                        var scheduleMode = await _scheduleResolver.ResolveCurrentScheduleAsync(db, door, ct);

                        // Seed the badge schedule into its entity before any vendor status request.
                        var panel = _statusTracker.GetOrAdd(
                            tenant.Id, StatusEntityCategory.Panel, door.ParentPanel.Id,
                            _ => new PanelStatusEntity(tenant.Id, (uint)door.ParentPanel.Id,
                                    door.ParentPanel.PanelMacAddress, PanelEntityType.LocksetIntegration,
                                    door.ParentPanel.PartitionId, door.ParentPanel.SiteId,
                                    _timeProvider, _featureCache));

                        // If the child under this door id is not a DoorStatusEntity, seeding is
                        // skipped but the vendor request below still happens.
                        if (panel.GetOrAddChild(_statusTracker, StatusEntityCategory.Door, door.Id,
                                DoorEntityType.LocksetIntegration.ToString()) is DoorStatusEntity badge)
                        {
                            // The override is reset to None for every badge, whether or not a
                            // schedule is restored.
                            badge.UpdateState("Override", OverrideType.NoOverride);

                            // Restore the last known schedule from the DB so the UI and
                            // commands have the correct mode immediately after reboot.
                            if (scheduleMode.HasValue)
                            {
                                var tz = scheduleMode.Value;
                                // Seed the in-memory entity only — never write the DB here.
                                if (tz == DoorTimeZoneMode.Unknown) tz = DoorTimeZoneMode.Card;
                                badge.UpdateState("TimeZone", tz);
                                // Only SchedulePrivacy seeds Locked; every other mode gets
                                // default(DoorLockState), the enum's zero value.
                                badge.UpdateState("Lock",
                                    tz == DoorTimeZoneMode.Lockdown ? DoorLockState.Locked : default(DoorLockState));

                                seeded++;
                            }
                        }

                        // A vendor request needs the config and both vendor ids; doors missing any
                        // of them keep only their seeded schedule.
                        if (door.IntegrationConfig is null || string.IsNullOrWhiteSpace(door.ExternalDeviceId)
                            || string.IsNullOrWhiteSpace(door.ParentExternalDeviceId))
                        {
                            continue;
                        }
                        var integrationKey = IntegrationKey.From(door.IntegrationConfig.IntegrationKey);
                        // A missing requester is logged as a warning for each affected door, and
                        // that door's request is skipped.
                        if (!requesterMap.TryGetValue(integrationKey, out var requester))
                        {
                            _logger.LogWarning(
                                "No status requester registered for integration {Key}; cannot fetch lock status. DoorId={Id}",
                                integrationKey, door.Id);
                            continue;
                        }

                        // The gateway and lock ids are normalized the same way MarkAllOfflineAsync
                        // keyed the store, so a response can land on the offline snapshot created
                        // at startup.
                        await requester.RequestLockStatusAsync(
                            tenant.Id,
                            door.IntegrationConfigId,
                            Norm(door.ParentExternalDeviceId),
                            Norm(door.ExternalDeviceId),
                            ct);
                        // Counts only requests that returned without throwing.
                        requested++;
                    }
                    catch (Exception ex)
                    {
                        // Catching per door keeps one failing door from aborting the tenant's
                        // pass; cancellation raised inside the door's calls is caught here too.
                        _logger.LogInformation(ex,
                            "Startup seed/request lock status failed. DoorId={Id}", door.Id);
                    }
                }

                if (doors.Count > 0)
                    _logger.LogInformation(
                        "Lockset Integration - Startup status: seeded schedule for {Seeded}, requested vendor status for {Requested} of {Total} doors. TenantId={Id}",
                        seeded, requested, doors.Count, tenant.Id);

                // Passing the already-loaded doors spares ReloadTenantAsync a second query; this
                // list used the same enabled-config filter as LoadDoorsAsync, and the call logs
                // its own errors instead of throwing.
                await ReloadTenantAsync(tenant.Id, db, doors, ct);
            }
            catch (Exception ex)
            {
                // Catching per tenant lets the pass continue with the next tenant after a database
                // or topology failure.
                _logger.LogInformation(ex, "SeedAndRequestLockStatus error. TenantId={Id}", tenant.Id);
            }
        }
    }
}
