/*
 * Turns lockset status events into a stored lock snapshot, live door status and change
 * notifications. HandleAsync reads the event's state flags, drops boot or reset events and derives
 * a Lockdown, Unlock or Schedule mode by priority. It then corrects that mode against the
 * previously stored snapshot and upserts the result into the shared status store. When the lock
 * maps to a door, the door's status entity in the status tracker is updated and notifications are
 * queued for the values that actually changed. A clock reset starts a detached time sync that
 * opens its own service scope and tenant database.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ProtectorNet.Db;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Controllers.Gen1.Status;
using ProtectorNet.Controllers.Gen1.Status.Enums;
using ProtectorNet.DateHelpers;
using ProtectorNet.Lockset.Abstract;
using ProtectorNet.Lockset.Abstract.Configuration;
using ProtectorNet.Lockset.Abstract.Events;
using ProtectorNet.Lockset.Abstract.Status;
using ProtectorNet.Lockset.Integrations;
using ProtectorNet.Lockset.Integrations.DormaKaba.Eplex;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.NCE;
using ProtectorNet.Notifications;
using ProtectorNet.Notifications.Helpers;
using ProtectorNet.StatusManager.Abstract;

namespace ProtectorNet.Lockset.IntegrationWorker.Handlers;

/// <summary>
/// Picked by CanHandle for LocksetStatus events only; it keeps no per-event state of its own, so
/// everything carried between events lives in the store and the status tracker.
/// </summary>
public sealed class LocksetStatusEventHandler : ICanonicalEventHandler
{
    /// <summary>
    /// Shared snapshot store keyed by tenant, integration key, gateway id and lockset id; each
    /// event reads the previous snapshot from it and writes the new one back.
    /// </summary>
    private readonly LocksetIntegrationStatusStore _store;
    private readonly INotificationProcessor _notificationProcessor;
    private readonly IPanelDataManager _panelDataManager;
    private readonly ITimeProvider _timeProvider;
    private readonly IDeviceFeatureCache _featureCache;
    private readonly IStatusTracker _statusTracker;
    /// <summary>
    /// Used by the clock sync and the schedule query, each of which opens its own scope and
    /// disposes it when done.
    /// </summary>
    private readonly IServiceScopeFactory _scopeFactory;
    private readonly Microsoft.Extensions.Logging.ILogger<LocksetStatusEventHandler> _logger;
    private readonly LocksetConfigJsonCrypto _crypto;
    private readonly ProtectorNet.Lockset.IntegrationWorker.Status.IDoorScheduleResolver _scheduleResolver;

    public LocksetStatusEventHandler(
        LocksetIntegrationStatusStore store,
        INotificationProcessor notificationProcessor,
        IPanelDataManager panelDataManager,
        ITimeProvider timeProvider,
        IDeviceFeatureCache featureCache,
        IStatusTracker statusTracker,
        IServiceScopeFactory scopeFactory,
        Microsoft.Extensions.Logging.ILogger<LocksetStatusEventHandler> logger,
        LocksetConfigJsonCrypto crypto,
        ProtectorNet.Lockset.IntegrationWorker.Status.IDoorScheduleResolver scheduleResolver)
    {
        _store               = store;
        _notificationProcessor = notificationProcessor;
        _panelDataManager    = panelDataManager;
        _timeProvider        = timeProvider;
        _featureCache        = featureCache;
        _statusTracker       = statusTracker;
        _scopeFactory        = scopeFactory;
        _logger              = logger;
        _crypto              = crypto;
        _scheduleResolver    = scheduleResolver;
    }

    public bool CanHandle(CanonicalEvent ev)
        => ev.Type == CanonicalEventType.LocksetStatus;

    /// <summary>
    /// Runs in a fixed order: parse the flags, skip boot events, derive the mode, apply the guards
    /// against the stored snapshot, upsert it, then update the door status and queue notifications.
    /// </summary>
    public async Task HandleAsync(CanonicalEvent evt, CancellationToken ct)
    {
        // The lockset id is part of the store key and the door lookup, so an event without it is
        // ignored.
        if (evt.LocksetExternalId is null) return;

        int lockFunction   = int.TryParse(evt.States.FirstOrDefault(s => s.StateId == "LockFunction")?.StateVal, out var lf) ? lf : 0;
        int batteryStatus  = int.TryParse(evt.States.FirstOrDefault(s => s.StateId == "BatteryStatus")?.StateVal, out var bs)
            ? bs
            : 0;
        string? voltageStr = evt.States.FirstOrDefault(s => s.StateId == "Voltage")?.StateVal;

        // Flags are true only for the exact, case-sensitive string "true"; "True", "1" or a
        // missing state all read as false.
        bool lockoutState             = evt.States.FirstOrDefault(s => s.StateId == "IndividualLockdown")?.StateVal    == "true";
        bool emergencyLockdown        = evt.States.FirstOrDefault(s => s.StateId == "EmergencyLockdown")?.StateVal    == "true";
        bool isLockdown               = lockoutState || emergencyLockdown;

        bool unlockedManualPassage    = evt.States.FirstOrDefault(s => s.StateId == "UnlockedManualPassageMode")?.StateVal == "true";
        bool unlockedPassageScheduled = evt.States.FirstOrDefault(s => s.StateId == "UnlockedManualPassageMode")?.StateVal == "true";
        bool emergencyPassage         = evt.States.FirstOrDefault(s => s.StateId == "EmergencyPassage")?.StateVal     == "true";
        bool individualPassage        = evt.States.FirstOrDefault(s => s.StateId == "IndividualPassage")?.StateVal    == "true";

        bool lockoutActive            = evt.States.FirstOrDefault(s => s.StateId == "LockoutState")?.StateVal == "true";
        bool accessScheduleActive     = evt.States.FirstOrDefault(s => s.StateId == "UnlockedPassageModeAccessSchedule")?.StateVal == "true";
        bool clockResetDetected       = evt.States.FirstOrDefault(s => s.StateId == "ClockResetDetected")?.StateVal == "true";
        bool remoteUnlockEnable       = evt.States.FirstOrDefault(s => s.StateId == "RemoteUnlockEnabled")?.StateVal == "true";
        string? remoteUnlockStr       = evt.States.FirstOrDefault(s => s.StateId == "RemoteUnlock")?.StateVal;
        // bool.TryParse ignores case and leaves false when the value is missing or unparseable.
        bool.TryParse(remoteUnlockStr, out bool remoteUnlockValue);

        string? panelTimeStr       = evt.States.FirstOrDefault(s => s.StateId == "CurrentTime")?.StateVal;
        // DateTime.TryParse leaves DateTime.MinValue when parsing fails, and panelTime is null
        // only for a blank string, so a non-blank but unparseable time becomes MinValue and can
        // match the boot check below.
        DateTime.TryParse(panelTimeStr, out var panelTimeRaw);
        DateTime? panelTime        = string.IsNullOrWhiteSpace(panelTimeStr) ? null : panelTimeRaw;
        string? thumbTurnPresentStr = evt.States.FirstOrDefault(s => s.StateId == "ThumbTurnPresent")?.StateVal;

        // Skip the boot/reset event — Voltage=0.0v and an unset clock are defaults before panel sends real data.
        if (voltageStr == "0.0v" && panelTime == DateTime.MinValue)
        {
            _logger.LogDebug(
                "Skipping boot/reset status for lock {Id}",
                evt.LocksetExternalId);
            return;
        }

        // Wake-time re-evaluation: the panel does NOT re-check UnlockedPassageModeAccessSchedule when
        // the wake schedule starts (no door event). The engine echoes the stale stored value with
        // "Schedule" and never re-sends "Unlock" when the schedule window ends.
        // Fix: always derive the mode from stable state flags via priority so the schedule window
        // opening and closing are both observed correctly.
        // LockoutState also forces Lockdown in the effective mode.
        bool lockdownState = lockoutActive || isLockdown;

        // Priority order is lockdown, then emergency or individual passage, then manual passage
        // with remote unlock enabled and no active access schedule, then Schedule. For example,
        // RemoteUnlockEnabled=true and UnlockedManualPassageMode=true with
        // UnlockedPassageModeAccessSchedule=true yields "Schedule", because the access schedule
        // flag blocks the remote-unlock branch.
        string effectiveOverrideMode = lockdownState  ? "Lockdown"
                                     : emergencyPassage || individualPassage ? "Unlock"
                                     : remoteUnlockEnable && !accessScheduleActive && !lockoutActive && unlockedManualPassage
                                         ? "Unlock"
                                     : "Schedule";

        // A missing gateway id is keyed as an empty string, the same key the new snapshot below
        // uses, so lookups and upserts line up.
        var existing = _store.GetLock(evt.TenantId, evt.IntegrationKey, evt.GatewayExternalId ?? "", evt.LocksetExternalId);

        bool existingClockResetDetected = existing?.ClockResetDetected ?? false;
        // A null TransferringUntil makes the lifted comparison false, so a lock with no transfer
        // in progress, or no stored snapshot, is never treated as in transfer.
        bool isInTransfer = existing?.TransferringUntil > DateTime.UtcNow;

        // When the panel detects a clock reset (ClockResetDetected=true in the event), schedule an
        // immediate panel call to sync the clock to the server's current UTC time.
        // Fire-and-forget so it never blocks the notification processing below.
        if (clockResetDetected && !existingClockResetDetected)
        {
            // The sync is started only when the stored snapshot does not already carry the reset
            // flag. It is not awaited, and SyncLocksetTimeOnClockResetAsync catches and logs its
            // own exceptions.
            _ = Task.Run(() => SyncLocksetTimeOnClockResetAsync(evt, ct), ct);
        }

        // Complement guard only applies to schedule-derived "Lockdown"; never touches "Unlock".
        if (effectiveOverrideMode is "Schedule" && existing?.OverrideMode == "Lockdown")
            effectiveOverrideMode = "Lockdown";

        // Schedule-phantom guard: once OverrideMode is already "Unlock" (Unlocked or Passage engine
        // state), Schedule-phantoms must not overwrite it. The panel cycles ScheduleControlled →
        // CyclingZone → Scheduled immediately after queueing; the settled state reflects the actual
        // override, preventing a stale Schedule echo from resetting a running passage.
        if (effectiveOverrideMode is "Schedule" && existing?.OverrideMode == "Unlock")
            effectiveOverrideMode = "Unlock";

        // A stored "Pulse" mode overrides every derived mode, including Lockdown, and no case in
        // ProcessStatusOverrideAudit handles it, so no status change or notification follows.
        if (existing?.OverrideMode == "Pulse")
            effectiveOverrideMode = "Pulse";

        // The with expression copies the stored snapshot and replaces only the listed members.
        // During a transfer the stored mode is kept as it is.
        var snapshot = existing is not null
            ? existing with
            {
                OverrideMode            = isInTransfer ? existing.OverrideMode : effectiveOverrideMode,
                Voltage                 = voltageStr,
                BatteryStatus           = batteryStatus,
                RemoteUnlock            = remoteUnlockValue,
                LockTime                = panelTime,
                ThumbTurnPresent        = thumbTurnPresentStr,
                LastSeenAt              = DateTimeOffset.UtcNow,
                IsOnline                = true
            }
            : new LockStatusSnapshot(
                evt.TenantId, evt.IntegrationKey, evt.GatewayExternalId ?? "", evt.LocksetExternalId,
                DateTimeOffset.UtcNow, true, voltageStr, batteryStatus,
                string.Empty,                 // SerialNumber (not present on wire events yet)
                remoteUnlockValue,            // RemoteUnlockEnabled
                panelTime,                    // CurrentTime
                thumbTurnPresentStr,          // ThumbTurnPresent
                0,                            // EscutcheonSerialNumber (not present on wire events yet)
                effectiveOverrideMode,        // OverrideMode
                false,                        // IsScheduleControlled (not present on wire events yet)
                null,                         // TransferringUntil (set by station engine, not here)
                false);

        // The upsert happens before the door lookup, so the store holds the latest snapshot even
        // when no door is mapped to this lock.
        _store.UpsertLock(snapshot);

        // Look up door data and update its status entity so LIVE SCREEN shows Override / Battery.
        {
            // With no matching door, the event updates only the store: there is no live status
            // change and no notification.
            var door = await _panelDataManager.FindLocksetIntegrationDoor(
                evt.TenantId, evt.IntegrationKey, evt.LocksetExternalId);
            if (door is not null)
            {
                // The factory runs only when the tracker has no panel entity for this id yet;
                // otherwise the existing entity is returned unchanged.
                var panelStatus = _statusTracker.GetOrAdd(
                    evt.TenantId,
                    StatusEntityCategory.Panel,
                    door.ParentPanel.Id,
                    _ => new PanelStatusEntity(
                        tenantId:          evt.TenantId,
                        panelId:           (uint)door.ParentPanel.Id,
                        macAddress:        door.ParentPanel.PanelMacAddress,
                        entityType:        PanelEntityType.LocksetIntegration,
                        partitionId:       door.ParentPanel.PartitionId,
                        siteId:            door.ParentPanel.SiteId,
                        timeProvider:      _timeProvider,
                        featureCache:      _featureCache,
                        healthSettingsManager: null));

                // The child is created as a lockset-integration door when it is missing. If an existing
                // child is not a DoorStatusEntity, the cast yields null and the battery update
                // below is skipped.
                var locksetStatus = panelStatus.GetOrAddChild(
                        _statusTracker,
                        StatusEntityCategory.Door,
                        door.Id,
                        DoorEntityType.LocksetIntegration.ToString()) as DoorStatusEntity;

                if (locksetStatus is not null && batteryStatus > 0)
                {
                    // Battery is updated even while the lock is in transfer; only the override,
                    // lock state and notifications are held back.
                    locksetStatus.Battery = DormaRules.ToBatteryStatus(batteryStatus);
                }

                // This is a factory rather than one context, so each queued notification gets its
                // own builder stamped with the current time.
                Func<CreateNotificationContext> createNotification = () => NotificationHelpers.CreateNotification(
                        door.ParentPanel.CustomerId,
                        door.ParentPanel.PartitionId,
                        _timeProvider.Now(),
                        _timeProvider.Now())
                    .AddPanel(door.ParentPanel)
                    .AddDoor(door);

                // While TransferringUntil is in the future, the door's override and lock state
                // stay as they are and no notifications are sent.
                if (!isInTransfer)
                {
                    var notificationsToQueue = await ProcessStatusOverrideAudit(
                        evt.TenantId,
                        locksetStatus!,
                        effectiveOverrideMode,
                        door,
                        remoteUnlockEnable,
                        lockoutActive,
                        accessScheduleActive,
                        createNotification,
                        ct);

                    // Notifications are finalized and processed one at a time, in the order the
                    // audit added them.
                    foreach (var notificationContext in notificationsToQueue)
                    {
                        await _notificationProcessor.Process(evt.TenantId, notificationContext.Finalize());
                    }
                }
            }
        }
    }

    /// <summary>
    /// Runs detached from the event, so it resolves its own tenant database and services from a new
    /// scope and logs any failure rather than throwing.
    /// </summary>
    private async Task SyncLocksetTimeOnClockResetAsync(CanonicalEvent evt, CancellationToken ct)
    {
        try
        {
            using var scope = _scopeFactory.CreateScope();
            var locator     = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
            var setDateTime = scope.ServiceProvider.GetRequiredService<DormaSetDateTimeService>();

            using var db = await locator.LocateDatabase(evt.TenantId);
            // Takes the first non-deleted device whose external id matches, together with its
            // integration config, from the tenant's database.
            var device = await db.LocksetIntegrationDevices
                .Include(d => d.IntegrationConfig)
                .Where(d => d.ExternalEntityId == evt.LocksetExternalId
                         && d.DeletedOn == null)
                .FirstOrDefaultAsync(ct);

            // A missing device and a device without a config both end here with a warning and no
            // sync.
            if (device?.IntegrationConfig is null)
            {
                _logger.LogWarning(
                    "ClockReset: integration config not found for lockset. LocksetId={Id}",
                    evt.LocksetExternalId);
                return;
            }

            // ConfigJson may be either plaintext or encrypted-at-rest depending on
            // which path wrote or last updated it. Decrypt only when it matches
            // the vault envelope shape.
            var configJson = device.IntegrationConfig.ConfigJson;
            if (_crypto.IsEncrypted(configJson)) configJson = _crypto.Decrypt(configJson);

            _logger.LogInformation(
                "ClockResetDetected=true — syncing time. LocksetId={Id}",
                evt.LocksetExternalId);

            // The result is only logged; a failed sync is not retried from here.
            bool ok = await setDateTime.SyncLocksetTimeAsync(
                device.IntegrationConfig.Id,
                evt.LocksetExternalId,
                configJson,
                ct);

            if (ok)
                _logger.LogInformation("Clock sync after reset succeeded. LocksetId={Id}", evt.LocksetExternalId);
            else
                _logger.LogWarning("Clock sync after reset failed. LocksetId={Id}", evt.LocksetExternalId);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "ClockReset sync exception. LocksetId={Id}", evt.LocksetExternalId);
        }
    }

    /// <summary>
    /// Writes the chosen mode into the door status entity and returns one notification per value
    /// that changed. A mode with no matching case, such as "Pulse", leaves the entity untouched and
    /// returns an empty list.
    /// </summary>
    private async Task<List<CreateNotificationContext>> ProcessStatusOverrideAudit(
        Guid tenantId,
        DoorStatusEntity locksetStatus,
        string overrideMode,
        LocksetIntegrationDoor door,
        bool remoteUnlockEnable,
        bool lockoutState,
        bool unlockedPassageModeAccessSchedule,
        Func<CreateNotificationContext> notificationCreator,
        CancellationToken ct)
    {
        var notifications = new List<CreateNotificationContext>();

        switch (overrideMode)
        {
            // Complement phantom present in Lockdown apply.
            case "Lockdown":
            {
                // The previous values are captured before UpdateState so that change detection
                // compares against the state before this event.
                var lockdownPrevLock     = locksetStatus.Lock;
                var lockdownPrevOverride = locksetStatus.Override;

                locksetStatus.UpdateState("Override", OverrideType.OverriddenUntilResume);
                locksetStatus.UpdateState("TimeZone", DoorTimeZoneMode.Card);
                locksetStatus.UpdateState("Lock", DoorLockState.Locked);

                // Repeated Lockdown events find Lock already Locked and Override already Manual,
                // so only the first one produces notifications.
                if (lockdownPrevLock != DoorLockState.Locked)
                    notifications.Add(notificationCreator().WithStateType("DOOR_LOCK_STATE").WithStateVal("LOCKED"));
                if (lockdownPrevOverride != OverrideType.OverriddenUntilResume)
                    notifications.Add(notificationCreator().WithStateType("DOOR_OVERRIDE_STATE").WithStateVal("MANUAL", DoorTimeZoneMode.Card));
                break;
            }

            // Complement phantom absent in Unlock apply.
            case "Unlock":
            {
                var unlockPrevLock     = locksetStatus.Lock;
                var unlockPrevOverride = locksetStatus.Override;

                // Mirrors the Lockdown case with Unlocked values; switching straight from Lockdown
                // to Unlock sends a lock-state notification but no override notification, because
                // Override is Manual in both.
                locksetStatus.UpdateState("Override", OverrideType.OverriddenUntilResume);
                locksetStatus.UpdateState("TimeZone", DoorTimeZoneMode.Unlock);
                locksetStatus.UpdateState("Lock", DoorLockState.Unlocked);

                if (unlockPrevLock != DoorLockState.Unlocked)
                    notifications.Add(notificationCreator().WithStateType("DOOR_LOCK_STATE").WithStateVal("UNLOCKED"));
                if (unlockPrevOverride != OverrideType.OverriddenUntilResume)
                    notifications.Add(notificationCreator().WithStateType("DOOR_OVERRIDE_STATE").WithStateVal("MANUAL", DoorTimeZoneMode.Unlock));
                break;
            }

            // Complement always present in Schedule apply.
            case "Schedule":
            {
                // Override is cleared before the schedule lookup and never produces a
                // notification, even when it was Manual before.
                locksetStatus.UpdateState("Override", OverrideType.NoOverride);

                var prevLock = locksetStatus.Lock;
                var prevTz   = locksetStatus.TimeZone;

                var tzModeRaw = await QueryCurrentDoorSchedule(tenantId, door, ct);
                _logger.LogInformation(
                    "ProcessStatusOverrideAudit Schedule: dbSchedule={DB} lockUnlockedFlag={Flag} DoorId={DoorId}",
                    tzModeRaw, unlockedPassageModeAccessSchedule, door.Id);

                // The database schedule takes precedence; the lock's own access-schedule flag is
                // used only when the database gives no answer.
                if (!tzModeRaw.HasValue && unlockedPassageModeAccessSchedule)
                    tzModeRaw = DoorTimeZoneMode.Unlock;

                // When both sources are unknown, TimeZone and Lock keep their previous values and
                // no notification is sent, although Override has already been reset.
                if (tzModeRaw is null)
                    break;

                var tzMode = tzModeRaw.Value;
                // A None mode is stored as NoSchedules, so a door without a schedule reports as
                // locked.
                if (tzMode == DoorTimeZoneMode.Unknown) tzMode = DoorTimeZoneMode.Unknown;

                // Only Unlocked maps to an unlocked door. For example, NoSchedules or Locked both
                // give Locked, so a change from Locked to NoSchedules sends a time-zone
                // notification but no lock notification.
                var newLock = tzMode == DoorTimeZoneMode.Unlock
                    ? DoorLockState.Unlocked
                    : DoorLockState.Locked;

                locksetStatus.UpdateState("TimeZone", tzMode);
                locksetStatus.UpdateState("Lock",
                    tzMode == DoorTimeZoneMode.Unlock ? DoorLockState.Unlocked : DoorLockState.Locked);

                if (prevLock != newLock)
                    notifications.Add(notificationCreator()
                        .WithStateType("DOOR_LOCK_STATE")
                        .WithStateVal(newLock == DoorLockState.Unlocked ? "UNLOCKED" : "LOCKED"));
                if (prevTz != tzMode)
                    notifications.Add(notificationCreator()
                        .WithStateType("DOOR_TZ_STATE")
                        .WithStateVal("SCHEDULE", tzMode));
                break;
            }
        }

        return notifications;
    }

    /// <summary>
    /// Opens a scoped tenant database for the duration of the resolver call and disposes it
    /// afterwards; a null result is the unknown case handled in the Schedule branch.
    /// </summary>
    private async Task<DoorTimeZoneMode?> QueryCurrentDoorSchedule(
        Guid tenantId, LocksetIntegrationDoor door, CancellationToken ct)
    {
        using var scope = _scopeFactory.CreateScope();
        var locator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
        await using var db = await locator.LocateDatabase(tenantId);
        return await _scheduleResolver.ResolveCurrentScheduleAsync(db, door, ct);
    }
}
