/*
 * Turns one normalized lockset state event into door status changes and outgoing notifications for
 * one tenant. HandleAsync first finds the door, its site and an optional card. It then reads a
 * shared per-lock cache (LocksetIntegrationStatusStore) for pending pulse and resume flags and the
 * current override mode, and walks each state in the event. Manual overrides, passage-mode
 * time-zone changes and all other states each update the in-memory door status entity and send
 * notifications through ProcessNotification, which adds camera details before handing off to the
 * notification processor. After the loop, override events trigger a delayed background status
 * request, and a consumed pulse waits briefly, returns the cached mode to Schedule and reports the
 * final lock state.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Controllers.Gen1.Status;
using ProtectorNet.Controllers.Gen1.Status.Enums;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Lockset.Abstract;
using ProtectorNet.Lockset.Abstract.Events;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Notifications;
using ProtectorNet.NCE;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.StatusManager.Abstract.Enums;

namespace ProtectorNet.Lockset.IntegrationWorker.Handlers;

/// <summary>
/// Keeps the scope factory rather than scoped services, so every event resolves its database,
/// trackers and caches from its own DI scope.
/// </summary>
internal sealed class NotificationEventHandler : ICanonicalEventHandler
{
    private readonly IServiceScopeFactory _scopeFactory;
    private readonly ILogger<NotificationEventHandler> _logger;
    private readonly INotificationProcessor _notificationProcessor;

    public NotificationEventHandler(
        IServiceScopeFactory scopeFactory,
        ILogger<NotificationEventHandler> logger,
        INotificationProcessor notificationProcessor)
    {
        _scopeFactory = scopeFactory;
        _logger = logger;
        _notificationProcessor = notificationProcessor;
    }

    /// <summary>
    /// Any event type other than State returns false here, so HandleAsync only ever sees State
    /// events.
    /// </summary>
    public bool CanHandle(CanonicalEvent ev)
        => ev.Type == CanonicalEventType.Audit;

    /// <summary>
    /// Adds camera details only when the notification names a door and the panel data manager
    /// returns a camera for that door; if either lookup comes back empty, it returns without
    /// changing the notification.
    /// </summary>
    private async Task SetCameraAssociationIfApplicable(
        Guid tenantId,
        IPanelDataManager panelDataManager,
        CreateNotificationContext notification)
    {
        var doorId = notification.GetRelatedDoorId();
        if (doorId == null) return;

        var cameraDevice = await panelDataManager.HasCameraForDoor(tenantId, doorId.Value)
            .ConfigureAwait(false);
        if (cameraDevice == null) return;

        // A failure in the zone lookup or conversion is logged and swallowed, so the notification
        // is still processed, just without camera data.
        try
        {
            var tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(cameraDevice.TimeZone);
            // Marking the value as UTC keeps the conversion from the UTC zone valid, because
            // TimeZoneInfo.ConvertTime throws for a Local-kind value with a non-local source zone.
            // Example: 14:30:00 UTC with a camera zone at UTC+2 gives "…T16:30:00.000".
            var utcTime = DateTime.SpecifyKind(notification.UtcTime, DateTimeKind.Utc);
            var integratorTime = TimeZoneInfo.ConvertTime(utcTime, TimeZoneInfo.Utc, tzInfo);
            notification.AddCamera(cameraDevice, integratorTime.ToString("yyyy-MM-ddTHH:mm:ss.fff"));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to build camera association for lockset notification");
        }
    }

    /// <summary>
    /// Early returns for an unknown door, unknown site or an event without states send nothing and
    /// leave the lock cache untouched.
    /// </summary>
    public async Task HandleAsync(CanonicalEvent ev, CancellationToken ct)
    {
        // The scope and everything resolved from it live until this method returns, which includes
        // the three-second pulse wait at the end.
        using var scope = _scopeFactory.CreateScope();
        var sp = scope.ServiceProvider;

        var tenantDbLocator = sp.GetRequiredService<ITenantDatabaseLocator>();
        var panelDataManager = sp.GetRequiredService<IPanelDataManager>();

        // The tenant database is looked up for the event's tenant and disposed asynchronously when
        // the method exits.
        await using var db = await tenantDbLocator.LocateDatabase(ev.TenantId);

        var door = await panelDataManager.FindLocksetIntegrationDoor(
            ev.TenantId, ev.IntegrationKey, ev.LocksetExternalId);

        if (door == null)
        {
            _logger.LogWarning(
                "Door not found. Key={Key} Lockset={Id}",
                ev.IntegrationKey, ev.LocksetExternalId);
            return;
        }

        var site = await db.Sites
            .FirstOrDefaultAsync(e => e.Id == door.ParentPanel.SiteId, ct);

        if (site == null)
        {
            _logger.LogWarning("Site not found. SiteId={Id}", door.ParentPanel.SiteId);
            return;
        }

        if (ev.States == null || ev.States.Count == 0)
        {
            _logger.LogDebug("State not found — skipped. EventName={Name}", ev.EventName);
            return;
        }

        // Soft-deleted cards are filtered out, so an event naming a deleted card goes out without
        // user details; the card is only attached on the generic notification path.
        Card? card = ev.CardId != null
            ? await db.Cards.Include(c => c.User)
                .Where(c => c.Id == ev.CardId.Value)
                .FilterSoftDeleted()
                .FirstOrDefaultAsync(ct)
            : null;

        // Site-local time is computed once and stamped, together with utcTime, on every
        // notification this event produces.
        var siteTz = SystemTimeZoneHelper.FindTimeZoneByStandardName(site.TimeZone);
        var utcTime = ev.OccurredAt.ToUniversalTime();
        var siteTime = TimeZoneInfo.ConvertTime(utcTime, siteTz);

        // Non-destructive copy: the caller's event keeps its original OccurredAt, and only the
        // local ev now carries the UTC value.
        ev = ev with { OccurredAt = utcTime };

        // Leading zeros are trimmed from the gateway id for log readability, e.g. "000123" logs as
        // "123"; a null gateway logs as an empty string.
        using var logScope = _logger.BeginScope(new Dictionary<string, object?>
        {
            ["gateway"] = (ev.GatewayExternalId ?? "").TrimStart('0'),
            ["device"] = door.Name,
        });

        var timeProvider = sp.GetRequiredService<ITimeProvider>();
        var featureCache = sp.GetRequiredService<IDeviceFeatureCache>();

        // Factory that tracker.GetOrAdd calls only when no panel entity exists yet; its string
        // argument is not used. MakeTz builds exactly the same entity.
        IStatusEntity Make(string e) => new PanelStatusEntity(
            ev.TenantId, (uint)door.ParentPanel.Id,
            door.ParentPanel.PanelMacAddress,
            PanelEntityType.LocksetIntegration, door.ParentPanel.PartitionId,
            door.ParentPanel.SiteId, timeProvider, featureCache, null);

        IStatusEntity MakeTz(string e) => new PanelStatusEntity(
            ev.TenantId, (uint)door.ParentPanel.Id,
            door.ParentPanel.PanelMacAddress,
            PanelEntityType.LocksetIntegration, door.ParentPanel.PartitionId,
            door.ParentPanel.SiteId, timeProvider, featureCache, null);

        // ── Shared services needed across state blocks ──
        var statusStore = sp.GetRequiredService<LocksetIntegrationStatusStore>();
        // The tracker holds long-lived status entities keyed by tenant, category and id. Updates
        // made here change the shared live status, not a per-event copy.
        var tracker = sp.GetRequiredService<IStatusTracker>();

        // True only when the lockset id is known and some state reports DOOR_LOCK_STATE =
        // UNLOCKED. Only such an event is allowed to consume a pending pulse or resume below.
        bool isPulseState = ev.LocksetExternalId != null
            && ev.States.Any(s => s.StateId == "DOOR_LOCK_STATE"
                && s.StateVal == "UNLOCKED");

        // Only an UNLOCKED lock state may consume a pending pulse or resume.
        bool consumePulse = isPulseState
            && statusStore.ConsumePulse(ev.TenantId, ev.IntegrationKey,
                ev.GatewayExternalId ?? "", ev.LocksetExternalId!);

        // Checked only when no pulse was consumed, so one event consumes at most one of the two
        // pending flags.
        bool consumeResume = !consumePulse && isPulseState
            && statusStore.ConsumeResume(ev.TenantId, ev.IntegrationKey,
                ev.GatewayExternalId ?? "", ev.LocksetExternalId ?? "");

        // A consumed resume needs no further processing.
        if (consumeResume) return;

        // Snapshot taken once before the loop. Later branches re-read the store because an earlier
        // state in the same event may already have upserted the lock.
        var cachedLock = statusStore.GetLock(
            ev.TenantId, ev.IntegrationKey,
            ev.GatewayExternalId ?? "", ev.LocksetExternalId ?? "");

        // Only locks already present in the cache are marked online and get their door entity
        // marked Connected; an unknown lock leaves connection status unchanged.
        if (cachedLock != null)
        {
            statusStore.UpsertLock(cachedLock with
            {
                IsOnline = true,
                LastSeenAt = DateTimeOffset.UtcNow
            });

            var panelStatus = tracker.GetOrAdd(ev.TenantId,
                StatusEntityCategory.Panel, door.ParentPanel.Id, Make);

            if (panelStatus.GetOrAddChild(tracker,
                    StatusEntityCategory.Door, door.Id,
                    DoorEntityType.LocksetIntegration.ToString()) is DoorStatusEntity doorEntity)
                doorEntity.Connection = ConnectionStatus.Online;
        }

        foreach (var state in ev.States)
        {
            // While a pulse is being consumed, the UNLOCKED lock state is not reported.
            if (consumePulse
                && cachedLock?.OverrideMode == "Pulse"
                && state.StateId == "DOOR_LOCK_STATE"
                && state.StateVal == "UNLOCKED")
                continue;

            // Override states split three ways: RESUMED may fall through to the generic
            // notification, MANUAL is fully handled here, and any other value falls through only
            // if it contains a colon.
            if (state.StateId == "DOOR_OVERRIDE_STATE")
            {
                if (state.StateVal == "RESUMED")
                {
                    var resumeSnap = statusStore.GetLock(
                        ev.TenantId, ev.IntegrationKey,
                        ev.GatewayExternalId ?? "", ev.LocksetExternalId ?? "");
                    _logger.LogInformation(
                        "GENERIC_RESUMED: OverrideMode={Mode} TransferringUntil={TU} Lock={Lock}",
                        resumeSnap?.OverrideMode, resumeSnap?.TransferringUntil,
                        ev.LocksetExternalId);

                    // A resume is dropped when there is no cached lock or the lock is already in
                    // Schedule or Normal mode.
                    if (resumeSnap?.OverrideMode is null or "Schedule" or "Normal")
                        continue;

                    // Any other mode returns to Schedule. Example: a cached Unlock becomes
                    // Schedule and a DOOR_OVERRIDE_STATE RESUMED notification is sent below; a
                    // cached Lockdown also becomes Schedule but sends nothing.
                    statusStore.UpsertLock(resumeSnap with { OverrideMode = "Schedule" });

                    // Leaving lockdown is not reported; other overrides fall through.
                    if (resumeSnap.OverrideMode == "Lockdown")
                        continue;
                }
                else if (state.StateVal == "MANUAL")
                {
                    // Determine Lockdown vs Unlock from the override Mode param.
                    var overrideMode = DoorTimeZoneMode.Unlock;
                    // The first DoorTimeZoneMode in the params decides the mode; with no such
                    // param the override counts as Unlock, so only an explicit Lockdown param
                    // selects Lockdown.
                    if (state.Params != null)
                    {
                        foreach (var p in state.Params)
                        {
                            if (p is DoorTimeZoneMode m) { overrideMode = m; break; }
                        }
                    }
                    var isLockdown = overrideMode == DoorTimeZoneMode.Lockdown;
                    var targetMode = isLockdown ? "Lockdown" : "Unlock";
                    var targetLock = isLockdown ? DoorLockState.Locked : DoorLockState.Unlocked;

                    var cached = statusStore.GetLock(
                        ev.TenantId, ev.IntegrationKey,
                        ev.GatewayExternalId ?? "", ev.LocksetExternalId ?? "");

                    _logger.LogInformation(
                        "GENERIC_MANUAL: IsLockdown={LD} Target={Target} CurrentMode={Mode} TransferringUntil={TU} Lock={Lock}",
                        isLockdown, targetMode, cached?.OverrideMode,
                        cached?.TransferringUntil, ev.LocksetExternalId);

                    // Already in the target mode.
                    if (cached?.OverrideMode == targetMode)
                        continue;
                    // During transfer, skip cached update AND notification.
                    var transferring = cached?.TransferringUntil;
                    // While the cached transfer deadline is still in the future, the cache, the
                    // door status entity and the notifications are all left unchanged.
                    if (transferring.HasValue
                        && transferring.GetValueOrDefault() > DateTime.UtcNow)
                    {
                        _logger.LogInformation(
                            "Suppressing GENERIC_MANUAL during transfer. IsLockdown={LD} OverrideMode={Mode} Lock={Lock}",
                            isLockdown, cached?.OverrideMode,
                            ev.LocksetExternalId);
                        continue;
                    }
                    // Without a cached lock only the cache update is skipped; the status entity
                    // and notifications below are still updated.
                    if (cached != null)
                        statusStore.UpsertLock(cached with { OverrideMode = targetMode });

                    // Send entity notification with TZ: "Override" child.
                    var panelStatus = tracker.GetOrAdd(ev.TenantId,
                        StatusEntityCategory.Panel, door.ParentPanel.Id, MakeTz);

                    var dsMan = panelStatus.GetOrAddChild(tracker,
                        StatusEntityCategory.Door, door.Id,
                        DoorEntityType.LocksetIntegration.ToString()) as DoorStatusEntity;
                    // The lock value is captured before the updates so the lock notification fires
                    // only on a real change. Example: a Lockdown override on a door already Locked
                    // sends only the override notification.
                    var originalLock = dsMan?.Lock;
                    dsMan?.UpdateState("Override", OverrideType.OverriddenUntilResume);
                    dsMan?.UpdateState("TimeZone", overrideMode);
                    dsMan?.UpdateState("Lock", targetLock);

                    var manModeNotification = NotificationHelpers
                        .CreateNotification(door.ParentPanel.CustomerId,
                            door.ParentPanel.PartitionId, utcTime, siteTime)
                        .AddPanel(door.ParentPanel).AddDoor(door)
                        .WithStateType("DOOR_OVERRIDE_STATE")
                        .WithStateVal("MANUAL", overrideMode);

                    await ProcessNotification(ev.TenantId, panelDataManager,
                        manModeNotification);

                    if (originalLock != targetLock)
                    {
                        var manLockNotification = NotificationHelpers
                            .CreateNotification(door.ParentPanel.CustomerId,
                                door.ParentPanel.PartitionId, utcTime, siteTime)
                            .AddPanel(door.ParentPanel).AddDoor(door)
                            .WithStateType("DOOR_LOCK_STATE")
                            .WithStateVal(targetLock);

                        await ProcessNotification(ev.TenantId, panelDataManager,
                            manLockNotification);
                    }
                    continue;
                }
                else if (!state.StateVal.Contains(':')) continue; // Not a reportable override — skip.

                // Fall through to normal notification for the remaining overrides.
            }

            // ── Passage mode (TZ update) ──
            if (state.StateId == "DOOR_TZ_STATE")
            {
                // Extract target TZ from state params.
                var tzMode = DoorTimeZoneMode.Unknown;
                // Defaults to Unknown when no DoorTimeZoneMode param is present; only Unlock maps
                // to Unlocked, so Unknown or any other mode targets Locked.
                if (state.Params != null)
                {
                    foreach (var p in state.Params)
                    {
                        if (p is DoorTimeZoneMode m) { tzMode = m; break; }
                    }
                }

                var targetLock = tzMode == DoorTimeZoneMode.Unlock
                    ? DoorLockState.Unlocked
                    : DoorLockState.Locked;

                // Skip passage mode if an override is active or transferring.
                var passCached = statusStore.GetLock(
                    ev.TenantId, ev.IntegrationKey,
                    ev.GatewayExternalId ?? "", ev.LocksetExternalId ?? "");
                var passMode = passCached?.OverrideMode;
                // An active Unlock, Lockdown or Pulse override, or an unexpired transfer deadline,
                // takes precedence over schedule-driven passage mode, so the whole state is
                // ignored.
                if (passMode is "Unlock" or "Lockdown" or "Pulse"
                    || (passCached?.TransferringUntil is { } tu && tu > DateTime.UtcNow))
                {
                    _logger.LogInformation(
                        "Suppressing DOOR_TZ_STATE (passage mode) during override/transfer. Mode={Mode} Lock={Lock}",
                        passCached?.OverrideMode, ev.LocksetExternalId);
                    continue;
                }
                // Accepting a passage-mode change puts the cached lock back in Schedule mode, and
                // the status entity's Override becomes None.
                if (passCached != null)
                    statusStore.UpsertLock(passCached with { OverrideMode = "Schedule" });

                var panelStatus = tracker.GetOrAdd(ev.TenantId,
                    StatusEntityCategory.Panel, door.ParentPanel.Id, MakeTz);

                var dsMan = panelStatus.GetOrAddChild(tracker,
                    StatusEntityCategory.Door, door.Id,
                    DoorEntityType.LocksetIntegration.ToString()) as DoorStatusEntity;
                // Both original values are captured before the updates so each of the two
                // notifications below is sent only when its own value actually changed.
                var originalLock = dsMan?.Lock;
                var originalTz = dsMan?.TimeZone;
                dsMan?.UpdateState("Override", OverrideType.NoOverride);
                dsMan?.UpdateState("TimeZone", tzMode);
                dsMan?.UpdateState("Lock", targetLock);

                // Send the TZ notification as its own message.
                if (originalTz != tzMode)
                {
                    var tzNotification = NotificationHelpers.CreateNotification(
                            door.ParentPanel.CustomerId,
                            door.ParentPanel.PartitionId,
                            utcTime, siteTime)
                        .AddPanel(door.ParentPanel).AddDoor(door)
                        .WithStateType(state.StateId);

                    // The payload is the state value followed by any params, e.g. the state value
                    // then DoorTimeZoneMode.Unlock; with no params it is the state value alone.
                    tzNotification.WithStateVal(state.Params != null && state.Params.Count > 0
                        ? new object[] { state.StateVal }.Concat(state.Params).ToArray()
                        : new object[] { state.StateVal });

                    await ProcessNotification(ev.TenantId, panelDataManager,
                        tzNotification);
                }

                if (originalLock != targetLock)
                {
                    var lockNotification = NotificationHelpers.CreateNotification(
                            door.ParentPanel.CustomerId,
                            door.ParentPanel.PartitionId,
                            utcTime, siteTime)
                        .AddPanel(door.ParentPanel).AddDoor(door)
                        .WithStateType("DOOR_LOCK_STATE")
                        .WithStateVal(targetLock == DoorLockState.Unlocked
                            ? "UNLOCKED" : "LOCKED");

                    await ProcessNotification(ev.TenantId, panelDataManager,
                        lockNotification);
                }
                // Time-zone states never reach the generic notification below, even when neither
                // value changed and nothing was sent.
                continue;
            }

            var stateVal = state.StateVal;

            // During Lockdown, a denied read is reported as READER_LOCKDOWN. The check reads the
            // cache snapshot taken before the loop.
            if (state.StateId == "READER_ACCESS_DENIED" && cachedLock?.OverrideMode == "Lockdown")
                stateVal = "READER_LOCKDOWN";

            var statusNotification = NotificationHelpers
                .CreateNotification(door.ParentPanel.CustomerId,
                    door.ParentPanel.PartitionId, utcTime, siteTime)
                .AddPanel(door.ParentPanel).AddDoor(door)
                .WithStateType(state.StateId);

            // Params are dropped for a WRONG_TZ access denial, so that notification carries only
            // its state value.
            bool hasParams = state.Params != null && state.Params.Count > 0
                             && !(state.StateId == "READER_ACCESS_DENIED" && state.StateVal == "WRONG_TZ");

            statusNotification.WithStateVal(hasParams
                ? new object[] { stateVal }.Concat(state.Params!).ToArray()
                : new object[] { stateVal });

            // Card, user and inside-reader details are attached only on this generic path, never
            // to override or time-zone notifications.
            if (card != null) statusNotification.AddUser(card.User, card);
            if (door.InsideReader != null) statusNotification.AddReader(door.InsideReader);

            await ProcessNotification(ev.TenantId, panelDataManager,
                statusNotification);
        }

        // ── Background status refresh for override events ──
        // After an override state, ask the integration to refresh the
        // lock status in the background.
        bool hasOverrideState = ev.States.Any(s => s.StateId == "DOOR_OVERRIDE_STATE");
        // Runs whenever any state is an override, even if every override state was skipped in the
        // loop, but only for doors with a positive integration config id.
        if (hasOverrideState && door.IntegrationConfigId > 0)
        {
            // Capture the values needed for the refresh.
            var capturedTenantId = ev.TenantId;
            var capturedConfigId = door.IntegrationConfigId;
            var capturedGwId = ev.GatewayExternalId ?? "";
            var capturedLockId = ev.LocksetExternalId ?? "";

            // Fire-and-forget: HandleAsync does not await this task, and the event's cancellation
            // token is not passed in, so the two-second delay and the request proceed after the
            // handler returns.
            _ = Task.Run(async () =>
            {
                await Task.Delay(TimeSpan.FromSeconds(2));
                try
                {
                    // A fresh scope is needed because the handler's own scope is disposed by the
                    // time this runs.
                    using var refreshScope = _scopeFactory.CreateScope();
                    // Picks the first registered requester whose key matches the fixed integration
                    // key; if none matches, no request is made. Any failure is logged only at
                    // debug level.
                    var requester = refreshScope.ServiceProvider
                        .GetServices<IStatusRequester>()
                        .FirstOrDefault(r => r.IntegrationKey == IntegrationKey.From("Dorma"));
                    if (requester != null)
                        await requester.RequestLockStatusAsync(
                            capturedTenantId, capturedConfigId,
                            capturedGwId, capturedLockId, CancellationToken.None);
                }
                catch (Exception ex)
                {
                    _logger.LogDebug(ex, "Post-audit status refresh failed. LockId={Id}",
                        capturedLockId);
                }
            });
        }

        // ── Pulse is done — give the door a moment to relock, ──
        // then revert Pulse back to Schedule and report the lock state.
        if (consumePulse)
        {
            // The wait honors the event's token; a cancellation throws here and skips both the
            // revert and the final lock notification.
            await Task.Delay(TimeSpan.FromSeconds(3), ct);

            var pulseCached = statusStore.GetLock(
                ev.TenantId, ev.IntegrationKey,
                ev.GatewayExternalId ?? "", ev.LocksetExternalId ?? "");
            // Reverts only if the mode is still Pulse, so an override written during the wait is
            // kept.
            if (pulseCached?.OverrideMode == "Pulse")
                statusStore.UpsertLock(pulseCached with { OverrideMode = "Schedule" });

            var panelStatus = tracker.GetOrAdd(ev.TenantId,
                StatusEntityCategory.Panel, door.ParentPanel.Id, Make);
            var doorStatus = panelStatus.GetOrAddChild(tracker,
                StatusEntityCategory.Door, door.Id,
                DoorEntityType.LocksetIntegration.ToString()) as DoorStatusEntity;
            doorStatus?.UpdateState("Override", OverrideType.NoOverride);
            // The final lock follows the door's time-zone mode: an Unlock passage mode leaves the
            // door Unlocked; any other mode, including no status entity, ends Locked and reports
            // "LOCKED".
            var isUnlocked = doorStatus?.TimeZone == DoorTimeZoneMode.Unlock;
            doorStatus?.UpdateState("Lock", DoorLockState.Unlocked);
            if (!isUnlocked)
            {
                doorStatus?.UpdateState("Lock", DoorLockState.Locked);
            }

            var refresh = NotificationHelpers
                .CreateNotification(door.ParentPanel.CustomerId,
                    door.ParentPanel.PartitionId, utcTime, siteTime)
                .AddPanel(door.ParentPanel).AddDoor(door)
                .WithStateType("DOOR_LOCK_STATE")
                .WithStateVal(isUnlocked ? "UNLOCKED" : "LOCKED");

            await ProcessNotification(ev.TenantId, panelDataManager,
                refresh);
        }

    }

    /// <summary>
    /// Camera details are added before Finalize, so the finalized payload passed to the processor
    /// already carries them.
    /// </summary>
    private async Task ProcessNotification(
        Guid tenantId,
        IPanelDataManager panelDataManager,
        CreateNotificationContext notification)
    {
        if (notification == null) return;

        await SetCameraAssociationIfApplicable(
            tenantId, panelDataManager, notification);
        await _notificationProcessor.Process<IProcessableNotification>(
            tenantId, notification.Finalize());
    }
}
