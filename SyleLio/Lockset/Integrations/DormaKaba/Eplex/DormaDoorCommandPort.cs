/*
 * Turns one queued door command into a call on the lock gateway's HTTP session. ExecuteAsync opens
 * a scope, resolves the tenant database, loads the integration config to get a session, and finds
 * the door, its site and its panel and door status entities. It then records pulses and resumes in
 * the status store, supersedes pending and idle running jobs for the same lock, and saves them. It
 * skips a resume while an item is still running. Otherwise it posts the matching endpoint and only
 * logs the outcome, so gateway failures, timeouts and unsupported kinds never leave the method.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Controllers.Gen1.Status;
using ProtectorNet.Controllers.Gen1.Status.Enums;
using ProtectorNet.Db;
using ProtectorNet.DateHelpers;
using ProtectorNet.Lockset.Abstract;
using ProtectorNet.Lockset.Abstract.Commands;
using ProtectorNet.Lockset.Abstract.Configuration;
using ProtectorNet.Lockset.Integrations.DormaKaba.Eplex.Dtos;
using ProtectorNet.Lockset.Integrations.DormaKaba.Eplex.Htpp;
using ProtectorNet.Lockset.Integrations.DormaKaba.Eplex.Http;
using ProtectorNet.Lockset.IntegrationWorker.Commands;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Notifications;
using ProtectorNet.NCE;
using ProtectorNet.StatusManager.Abstract;

namespace ProtectorNet.Lockset.Integrations.DormaKaba.Eplex;

/// <summary>
/// Takes its collaborators from the constructor and keeps no per-command state except _statusId,
/// which each ExecuteAsync call overwrites.
/// </summary>
public sealed class DormaDoorCommandPort : IIntegrationDoorCommandPort
{
    private readonly IServiceScopeFactory _scopeFactory;
    private readonly LocksetIntegrationStatusStore _statusStore;
    private readonly DormaSessionManager _sessionManager;
    private readonly LocksetConfigJsonCrypto _crypto;
    private readonly ILogger<DormaDoorCommandPort> _logger;

    // Real-time status and notification wiring.
    private readonly IRealtimeNotificationReporter _reporter;
    private readonly IStatusTracker _statusTracker;
    private readonly INotificationProcessor _notificationProcessor;
    private readonly IPanelDataManager _panelDataManager;
    private readonly ITimeProvider _timeProvider;
    private readonly IDeviceFeatureCache? _featureCache;
    // Last passive status id, built from the panel MAC address and the door id.
    private string? _statusId;

    /// <summary>
    /// Fixed provider name. The status store calls below pass the same literal rather than
    /// p.Provider.
    /// </summary>
    public string Provider => "Dorma";

    public DormaDoorCommandPort(
        IServiceScopeFactory scopeFactory,
        LocksetIntegrationStatusStore statusStore,
        DormaSessionManager sessionManager,
        LocksetConfigJsonCrypto crypto,
        ILogger<DormaDoorCommandPort> logger,
        IRealtimeNotificationReporter reporter,
        IStatusTracker statusTracker,
        INotificationProcessor notificationProcessor,
        IPanelDataManager panelDataManager,
        ITimeProvider timeProvider,
        IDeviceFeatureCache featureCache)
    {
        _scopeFactory = scopeFactory;
        _sessionManager = sessionManager;
        _crypto = crypto;
        _logger = logger;
        _reporter = reporter;
        _statusTracker = statusTracker;
        _notificationProcessor = notificationProcessor;
        _panelDataManager = panelDataManager;
        _timeProvider = timeProvider;
        _featureCache = featureCache;
        _statusStore = statusStore;
    }

    /// <summary>
    /// Posts the cancel-lockdown endpoint and turns any exception into a result with Status 2 and
    /// ErrorCode 0, so the caller always gets a value. This includes cancellation, which therefore
    /// never reaches ExecuteAsync's timeout handler.
    /// </summary>
    private async Task<CommandResultDTO> TryCancelLockdownAsync(DormaApiSession session, string lockId, CancellationToken ct)
    {
        try
        {
            return await session.PostAsync<CommandResultDTO>(DormaEndpoints.LockCancelLockdown(lockId), new CommandOnlyRequest(), ct);
        }
        catch (Exception ex)
        {
            _logger.LogInformation(ex, "CancelLockdown failed but ignoring — gateway may have returned 400 with ErrorCode=0. Lockset={Lock}", lockId);
            return new CommandResultDTO { Status = 2, ErrorCode = 0 };
        }
    }

    // Resolves the MainDatabaseContext for the message's tenant.
    private static async Task<MainDatabaseContext> GetDbAsync(IServiceScope scope, Guid tenantId, CancellationToken ct)
    {
        var locator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
        return await locator.LocateDatabase(tenantId);
    }
    // For override commands: updates the lockset status entity and builds the matching state notifications.
    private async Task<List<CreateNotificationContext>> ProcessOverrideAudit(
        Guid tenantId, LocksetIntegrationDoor door, DoorStatusEntity locksetStatus,
        DoorCommandKind kind, Func<CreateNotificationContext> notificationCreator)
    {
        // Starts empty, and the default branch returns it unchanged. The temporary lock and unlock
        // kinds and the cancel kinds therefore change no state and produce no notifications.
        var notifications = new List<CreateNotificationContext>();

        switch (kind)
        {
            case DoorCommandKind.Lockdown:
                locksetStatus.UpdateState("Override", OverrideType.OverriddenUntilResume);
                locksetStatus.UpdateState("TimeZone", DoorTimeZoneMode.Lockdown);
                locksetStatus.UpdateState("Lock", DoorLockState.Locked);
                // Each notification calls notificationCreator again, so every entry is a separate
                // context with its own timestamps.
                notifications.Add(notificationCreator().WithStateType("DOOR_LOCK_STATE").WithStateVal("LOCKED"));
                notifications.Add(notificationCreator().WithStateType("DOOR_OVERRIDE_STATE").WithStateVal("MANUAL", DoorTimeZoneMode.Lockdown));
                break;
            case DoorCommandKind.EmergencyPassage:
                locksetStatus.UpdateState("Override", OverrideType.OverriddenUntilResume);
                locksetStatus.UpdateState("TimeZone", DoorTimeZoneMode.Unlock);
                locksetStatus.UpdateState("Lock", DoorLockState.Unlocked);
                notifications.Add(notificationCreator().WithStateType("DOOR_LOCK_STATE").WithStateVal("UNLOCKED"));
                notifications.Add(notificationCreator().WithStateType("DOOR_OVERRIDE_STATE").WithStateVal("MANUAL", DoorTimeZoneMode.Unlock));
                // Indefinite unlock also reports the contact as open, which the indefinite lock
                // case does not.
                notifications.Add(notificationCreator().WithStateType("DOOR_CONTACT_STATE").WithStateVal("OPEN"));
                break;
            case DoorCommandKind.Pulse:
                // A pulse only changes the lock state and leaves the override and time-zone
                // entries as they were.
                locksetStatus.UpdateState("Lock", DoorLockState.Unlocked);
                notifications.Add(notificationCreator().WithStateType("DOOR_LOCK_STATE").WithStateVal("UNLOCKED"));
                notifications.Add(notificationCreator().WithStateType("DOOR_CONTACT_STATE").WithStateVal("OPEN"));
                break;
            default:
                break;
        }

        return notifications;
    }

    public async Task ExecuteAsync(
        IntegrationDoorCommandPayload p,
        CancellationToken ct)
    {
        // Each command runs in its own scope.
        using var scope = _scopeFactory.CreateScope();

        // All config and job queries below use this tenant context, and one SaveChangesAsync
        // commits the supersede updates.
        var db = await GetDbAsync(scope, p.TenantId, ct);

        // A missing config throws before the try block, so unlike gateway errors it reaches the
        // caller.
        var config = await db.LocksetIntegrationConfigs.FirstOrDefaultAsync(c => c.Id == p.IntegrationConfigId, ct)
            ?? throw new InvalidOperationException($"IntegrationConfig not found: {p.IntegrationConfigId}");

        var configJson = config.ConfigJson;
        // configJson keeps the stored value unless IsEncrypted reports it as encrypted. Only
        // then is it decrypted before being handed to the session manager.
        if (_crypto.IsEncrypted(config.ConfigJson)) configJson = _crypto.Decrypt(config.ConfigJson);

        var session = _sessionManager.GetOrCreate(0, configJson);

        var lockId = p.DeviceExternalId;

        // Resolve LocksetIntegrationDoor by (TenantId, Provider, DeviceExternalId).
        var door = await _panelDataManager.FindLocksetIntegrationDoor(
            p.TenantId,
            IntegrationKey.From(p.Provider),
            p.DeviceExternalId);

        // Resolve the site for its time zone.
        var site = await db.Sites
            .FirstOrDefaultAsync(e => e.Id == door.ParentPanel.SiteId);

        var siteTimeZone = SystemTimeZoneHelper.FindTimeZoneByStandardName(site!.TimeZone);

        // Resolve the panel and door status entities.
        _statusId = door.ParentPanel.PanelMacAddress + "::LocksetIntegration::" + door.Id;
        // The panel status entity is keyed by tenant, Panel category and parent panel id. The
        // factory builds a PanelStatusEntity from the parent panel, casting its id to uint.
        var locksetStatus = _statusTracker.GetOrAdd(
            p.TenantId,
            StatusEntityCategory.Panel,
            door.ParentPanel.Id,
            (e) => new PanelStatusEntity(
                p.TenantId,
                (uint)door.ParentPanel.Id,
                door.ParentPanel.PanelMacAddress,
                PanelEntityType.LocksetIntegration,
                door.ParentPanel.PartitionId,
                door.ParentPanel.SiteId,
                _timeProvider,
                _featureCache!,
                null!));

        // This is the door child of that panel entity, keyed by door id. The as-cast yields null
        // if the child is not a DoorStatusEntity.
        var door8status = locksetStatus.GetOrAddChild(
            _statusTracker,
            StatusEntityCategory.Door,
            door.Id,
            DoorEntityType.LocksetIntegration.ToString()) as DoorStatusEntity;

        // Each call reads the clock twice, for the UTC and the local time, and it
        // attaches the parent panel and door.
        Func<CreateNotificationContext> notificationCreator = () =>
            NotificationHelpers.CreateNotification(
                customerId: door.ParentPanel.CustomerId,
                partitionId: door.ParentPanel.PartitionId,
                utcTime: _timeProvider.UtcNow(),
                localTime: _timeProvider.Now())
                .AddPanel(door.ParentPanel)
                .AddDoor(door);

        var notifications = new List<CreateNotificationContext>();

        // Record a pulse for this lockset.
        if (p.Command == DoorCommandKind.Pulse)
            _statusStore.RegisterPulse(p.TenantId, IntegrationKey.From("Dorma"), p.GatewayExternalId, lockId);

        // Record a resume for this lockset.
        if (p.Command == DoorCommandKind.Resume)
            _statusStore.RegisterResume(p.TenantId, IntegrationKey.From("Dorma"), p.GatewayExternalId, lockId);

        // Supersede earlier pending jobs and idle running jobs for the same lockset.
        var staleJobs = await db.LocksetIntegrationJobs
            .Where(j => j.LocksetExternalId == lockId
                     && j.IntegrationConfigId == p.IntegrationConfigId
                     && j.Status == "Pending")
            .ToListAsync(ct);

        // Every pending job for this lock and config is marked Superseded with a finish time,
        // whatever command it carried.
        foreach (var stale in staleJobs)
        {
            stale.Status = "Superseded";
            stale.FinishedAt = _timeProvider.Now();
        }

        var runningJobsForLockId = await db.LocksetIntegrationJobs
            .Where(j => j.LocksetExternalId == lockId
                     && j.IntegrationConfigId == p.IntegrationConfigId
                     && j.Status == "Running")
            .ToListAsync(ct);

        // Running jobs are superseded only when none of their items is still Running.
        foreach (var runningJob in runningJobsForLockId)
        {
            // Jobs with an item still executing are left alone.
            var hasActiveItems = await db.LocksetIntegrationJobItems
                .AnyAsync(i => i.LocksetJobId == runningJob.Id && i.Status == "Running", ct);

            // A job with a Running item keeps its Running status. For a resume, that same item
            // later triggers the skip below.
            if (hasActiveItems) continue;

            var waitingItems = await db.LocksetIntegrationJobItems
                .Where(i => i.LocksetJobId == runningJob.Id && i.Status == "WaitingCompletionResult")
                .ToListAsync(ct);

            // Items awaiting a completion result are failed with a fixed reason before the job
            // itself is superseded. Items in other states are left untouched.
            foreach (var w in waitingItems)
            {
                w.Status = "Failed";
                w.ErrorDetail = "Superseded by new command.";
                w.ProcessedAt = _timeProvider.Now();
            }

            runningJob.Status = "Superseded";
            runningJob.FinishedAt = _timeProvider.Now();
        }

        // Commits the supersede changes before the resume check, so they persist even when the
        // resume is then skipped.
        await db.SaveChangesAsync(ct);

        // A resume is skipped while any item for this lockset and integration is still running.
        if (p.Command == DoorCommandKind.Resume)
        {
            // Matches any Running item for this lock whose job belongs to the same config, so
            // items from other integrations cannot block the resume. Only the single-lockset
            // cancel kind is checked here; CancelLocksetsLockdown always proceeds.
            var itemStillRunning = await db.LocksetIntegrationJobItems
                .AnyAsync(i => i.LocksetExternalId == lockId
                            && i.Status == "Running"
                            && db.LocksetIntegrationJobs.Any(j => j.Id == i.LocksetJobId
                                                               && j.IntegrationConfigId == p.IntegrationConfigId), ct);

            if (itemStillRunning)
            {
                _logger.LogInformation(
                    "Resume skipped — item actively running. Lock={Lock}",
                    lockId);
                // Returns without posting, while the resume registered earlier in the status store
                // stays registered.
                return;
            }
        }

        try
        {
            // Each supported kind maps to one endpoint. Pulse goes to LockPulse, and temporary
            // relock and unlock go to LockLock and LockUnlock. Indefinite lock goes to
            // LockLockdown, indefinite unlock to LockEmergencyPassage, and both cancel kinds go to
            // TryCancelLockdownAsync. Any other kind throws NotSupportedException, which the
            // general catch below logs.
            var result = p.Command switch
            {
                DoorCommandKind.Pulse => await session.PostAsync<ProtectorNet.Lockset.Integrations.DormaKaba.Eplex.Dtos.CommandResultDTO>(
                    ProtectorNet.Lockset.Integrations.DormaKaba.Eplex.Htpp.DormaEndpoints.LockPulse(lockId),
                    new ProtectorNet.Lockset.Integrations.DormaKaba.Eplex.Dtos.CommandOnlyRequest(), ct),

                DoorCommandKind.Lock => await session.PostAsync<ProtectorNet.Lockset.Integrations.DormaKaba.Eplex.Dtos.CommandResultDTO>(
                    ProtectorNet.Lockset.Integrations.DormaKaba.Eplex.Htpp.DormaEndpoints.LockLock(lockId),
                    new ProtectorNet.Lockset.Integrations.DormaKaba.Eplex.Dtos.CommandOnlyRequest(), ct),

                DoorCommandKind.Unlock => await session.PostAsync<ProtectorNet.Lockset.Integrations.DormaKaba.Eplex.Dtos.CommandResultDTO>(
                    ProtectorNet.Lockset.Integrations.DormaKaba.Eplex.Htpp.DormaEndpoints.LockUnlock(lockId),
                    new ProtectorNet.Lockset.Integrations.DormaKaba.Eplex.Dtos.CommandOnlyRequest(), ct),

                DoorCommandKind.Lockdown => await session.PostAsync<ProtectorNet.Lockset.Integrations.DormaKaba.Eplex.Dtos.CommandResultDTO>(
                    ProtectorNet.Lockset.Integrations.DormaKaba.Eplex.Htpp.DormaEndpoints.LockLockdown(lockId),
                    new ProtectorNet.Lockset.Integrations.DormaKaba.Eplex.Dtos.CommandOnlyRequest(), ct),

                DoorCommandKind.Resume => await TryCancelLockdownAsync(session, lockId, ct),

                DoorCommandKind.CancelLockdown => await TryCancelLockdownAsync(session, lockId, ct),

                DoorCommandKind.EmergencyPassage => await session.PostAsync<ProtectorNet.Lockset.Integrations.DormaKaba.Eplex.Dtos.CommandResultDTO>(
                    ProtectorNet.Lockset.Integrations.DormaKaba.Eplex.Htpp.DormaEndpoints.LockEmergencyPassage(lockId),
                    new ProtectorNet.Lockset.Integrations.DormaKaba.Eplex.Dtos.CommandOnlyRequest(), ct),

                _ => throw new NotSupportedException($"Unsupported command kind: {p.Command}")
            };

            // A warning is logged only when IsSuccess is false and ErrorCode is nonzero. A result
            // with ErrorCode 0, such as the one TryCancelLockdownAsync makes after a failure,
            // takes the success log.
            if (!result.IsSuccess && result.ErrorCode != 0)
                _logger.LogWarning(
                    "Dorma command returned non-success. Command={Cmd} Lock={Lock} Status={Status} ErrorCode={EC} Error={Err}",
                    p.Command, lockId, result.Status, result.ErrorCode, result.ErrorString);
            else
                _logger.LogInformation(
                    "Dorma command succeeded. Command={Cmd} Lock={Lock}",
                    p.Command, lockId);

        }
        catch (TaskCanceledException)
        {
            // TaskCanceledException derives from Exception, so it must be caught before the
            // general handler. Both a timeout and cancellation of ct end here.
            _logger.LogInformation(
                "Dorma command timeout. Command={Cmd} Lock={Lock}",
                p.Command, lockId);
        }
        catch (Exception ex)
        {
            // All other failures, including unsupported kinds, are logged at Information and not
            // rethrown, so the caller sees the command as completed.
            _logger.LogInformation(
                ex,
                "Dorma command failed. Command={Cmd} Lock={Lock}",
                p.Command, lockId);
        }
    }
}
