/*
 * Pushes configuration jobs to networked locks over an HTTP session and records what still awaits
 * confirmation from the lock. ApplyAsync is the entry point for one queued job item. It loads the
 * item and integration config, checks once per lock per job that the lock is online, then routes
 * to a full configure or to one incremental handler (settings, schedule, holiday, clock,
 * credential batch). Handlers compare hashes against stored snapshots to skip unchanged data, post
 * the command, and add pending-configure rows with a five-minute expiry. When any item for a lock
 * fails, the lock's other pending items in the same job are failed with it, and progress is
 * reported to operators along the way.
 */
using System.Net.Http.Json;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Lockset.Abstract;
using ProtectorNet.Lockset.Abstract.Configuration;
using ProtectorNet.Lockset.Abstract.Models;
using ProtectorNet.Lockset.Abstract.Status;
using ProtectorNet.Lockset.Integrations.DormaKaba.Eplex.Dtos;
using ProtectorNet.Lockset.Integrations.DormaKaba.Eplex.Htpp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using ProtectorNet.Controllers;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Lockset.Integrations.DormaKaba.Eplex.Http;

namespace ProtectorNet.Lockset.Integrations.DormaKaba.Eplex;

/// <summary>
/// Implements the lockset apply port; each handler changes the tracked job item entity, and
/// ApplyAsync decides when those changes are saved.
/// </summary>
public sealed class DormaConfigApplyPort : ILocksetConfigApplyPort
{
    /// <summary>
    /// Used only to warn operators. A schedule list with exactly 15 entries triggers the warning,
    /// while 14 or 16 do not.
    /// </summary>
    private const int MaxSchedules = 15;
    /// <summary>
    /// The chunk size for credential add and remove commands. Lists longer than this are sent 25 at
    /// a time, and later chunks are carried by extra pending CredentialBatch items.
    /// </summary>
    private const int MaxCredentialsPerCommand = 25;
    /// <summary>
    /// The confirmation window in minutes, written as ExpiresAt on every pending-configure row that
    /// the incremental and full paths add.
    /// </summary>
    private const int ConfirmationTimeoutMinutes = 5;

    private readonly DormaSessionManager _sessionManager;
    private readonly DormaPayloadProvider _payloadProvider;
    private readonly DormaSetDateTimeService _setDateTime;
    private readonly ITenantDatabaseLocator _dbLocator;
    private readonly ILogger<DormaConfigApplyPort> _logger;
    private readonly ITimeProvider _timeProvider;
    private readonly IRealtimeNotificationReporter _reporter;
    private readonly DormaHashProvider _hash;
    /// <summary>
    /// Holds lock status snapshots that are shared across calls. CheckLockOnlineAsync reads them,
    /// and ApplyFullConfigureAsync writes TransferringUntil into them.
    /// </summary>
    private readonly LocksetIntegrationStatusStore _statusStore;
    private readonly DormaStatusRequester _statusRequester;

    public string Provider => "Dorma";

    /// <summary>
    /// Only stores the injected services and does no work, so creating the port is cheap and has no
    /// side effects.
    /// </summary>
    public DormaConfigApplyPort(
        DormaSessionManager sessionManager,
        DormaPayloadProvider payloadProvider,
        DormaSetDateTimeService setDateTime,
        ITenantDatabaseLocator dbLocator,
        ILogger<DormaConfigApplyPort> logger,
        ITimeProvider timeProvider,
        IRealtimeNotificationReporter reporter,
        DormaHashProvider hash,
        LocksetIntegrationStatusStore statusStore,
        DormaStatusRequester statusRequester)
    {
        _statusRequester = statusRequester;
        _sessionManager = sessionManager;
        _payloadProvider = payloadProvider;
        _setDateTime = setDateTime;
        _dbLocator = dbLocator;
        _logger = logger;
        _timeProvider = timeProvider;
        _reporter = reporter;
        _hash = hash;
        _statusStore = statusStore;
    }

    /// <summary>
    /// Sends lock settings straight away, outside the job queue. It writes no job item, pending row
    /// or snapshot, so nothing later confirms the change. Failures are only logged, and exceptions
    /// are logged and then rethrown to the caller.
    /// </summary>
    public async Task UpdateLockSettingsAsync(string locksetExternalId, UpdateLockSettingsRequest request,string configJson, CancellationToken ct)
    {
        // Passes 0 where the queued paths pass the integration config id, and builds the session
        // from the caller's configJson.
        var session = _sessionManager.GetOrCreate(0,configJson);

        // The DTO is built from the request field by field. A null DoorName is sent as null here,
        // whereas the queued ApplySettingsAsync substitutes a default name.
        var dto = new LockSettingsCommandDTO
        {
            CommandID = 0,         // Not tracked in background queue
            DoorName = request.DoorName,
            FunctionType = request.FunctionType,
            UnlockTime = request.UnlockTime,
            TamperCount = request.TamperCount,
            ShuntTimer = request.ShuntTimer,
            ManualPassageDuration = request.ManualPassageDuration,
            DoorHeldOpenTime = request.DoorHeldOpenTime
        };

        try
        {
            var result = await session.PostAsync<CommandResultDTO>(
                DormaEndpoints.LockUpdateSettings(locksetExternalId), dto, ct);

            // A result counts as rejected only when IsSuccess is false and ErrorCode is nonzero.
            // An unsuccessful result with ErrorCode 0 is logged as a success.
            if (!result.IsSuccess && result.ErrorCode != 0)
            {
                _logger.LogWarning("Direct settings update failed. Lockset={Lock} ErrorCode={Code} Error={Err}", locksetExternalId, result.ErrorCode, result.ErrorString);
            }
            else
            {
                _logger.LogInformation("Direct settings update succeeded. Lockset={Lock}", locksetExternalId);
            }
        }
        catch (TaskCanceledException)
        {
            _logger.LogWarning("Direct settings update timed out. Lockset={Lock}", locksetExternalId);
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Direct settings update exception. Lockset={Lock}", locksetExternalId);
            throw;
        }
    }

    /// <summary>
    /// Returns true when a fresh online status is already cached, and otherwise probes the lock
    /// directly. It never throws: every failure of the probe, including cancellation through ct,
    /// becomes false.
    /// </summary>
    public async Task<bool> CheckLockOnlineAsync(Guid tenantId, IntegrationKey integrationKey, string gatewayId, string locksetExternalId, int integrationConfigId, string configJson, CancellationToken ct = default)
    {
        // Check for a recent heartbeat in the MQTT Status Store first.
        // If the lock has reported an online status via MQTT within the expected interval, we can skip the REST request entirely!
        var snap = _statusStore.GetLock(tenantId, integrationKey, gatewayId, locksetExternalId);
        // The status counts as fresh only if it is online and was seen less than 60 seconds ago by
        // the wall clock. For example, a status seen 59 seconds ago skips the probe, and one seen
        // 61 seconds ago triggers it.
        if (snap != null && snap.IsOnline && (DateTimeOffset.UtcNow - snap.LastSeenAt) < TimeSpan.FromSeconds(60))
        {
            _logger.LogDebug("Lock online confirmed via recent MQTT status. Lockset={Lock}", locksetExternalId);
            return true;
        }

        try
        {
            // The returned status is ignored. Reaching the next line without an exception is the
            // only signal that is used.
            await _statusRequester.ReadLockStatusAsync(
                tenantId, integrationConfigId, configJson,
                locksetExternalId, 0, ct: ct);

            // If we reach here, the lock responded
            return true;
        }
        catch
        {
            // Timeout OR no response = lockset is OFF or unreachable
            return false;
        }
    }

    /// <summary>
    /// Processes one job item end to end and maps its final status to an ApplyResult. Missing item
    /// or config rows, an offline lock, and a handler failure give non-retryable failures. Only an
    /// exception escaping a handler yields a retryable failure, after the item and its pending
    /// siblings are marked failed and saved.
    /// </summary>
    public async Task<ApplyResult> ApplyAsync(ConfigApplyPlan plan, CancellationToken ct)
    {
        // Open a scoped DB connection for this entire apply operation
        using var db = await _dbLocator.LocateDatabase(plan.TenantId);
        var now = _timeProvider.Now();

        var item = await db.LocksetIntegrationJobItems
            .FirstOrDefaultAsync(i => i.Id == plan.OperationItemId, ct);

        // Nothing is saved on this path, because no tracked item exists to update.
        if (item is null)
        {
            _logger.LogInformation("LocksetJobItem not found. ItemId={Id}", plan.OperationItemId);
            return ApplyResult.Fail("LocksetJobItem not found.", temporary: false);
        }

        var config = await db.LocksetIntegrationConfigs
            .FirstOrDefaultAsync(c => c.Id == plan.IntegrationConfigId, ct);

        if (config is null)
        {
            _logger.LogError("IntegrationConfig not found. ConfigId={Id}", plan.IntegrationConfigId);
            return ApplyResult.Fail("IntegrationConfig not found.", temporary: false);
        }

        try
        {
            // Set in the tracked entity before anything else, so that even the exception path
            // records when processing was attempted.
            item.ProcessedAt = now;
            var session = _sessionManager.GetOrCreate(plan.IntegrationConfigId,config.ConfigJson);

            // The status check runs once per lock per job. It is skipped when another item for the
            // same lock in this job is already Success, Skip, WaitingCompletionResult or Running.
            // Failed and Pending siblings do not count, so after one item fails the next item for
            // that lock checks the lock again.
            var isFirstItemForLockset = !await db.LocksetIntegrationJobItems
                .AnyAsync(i =>
                    i.LocksetJobId == item.LocksetJobId      &&
                    i.LocksetExternalId == item.LocksetExternalId &&
                    i.Id != item.Id                          &&
                    (i.Status == IntegrationJobItemStatus.Success ||
                     i.Status == IntegrationJobItemStatus.Skip ||
                     i.Status == IntegrationJobItemStatus.WaitingCompletionResult ||
                     i.Status == IntegrationJobItemStatus.Running), ct);

            if (isFirstItemForLockset)
            {
                _logger.LogInformation("Performing status check. Lockset={Lock} ItemId={Id}", item.LocksetExternalId, item.Id);

                await _reporter.TableUpdateStatus(
                    plan.TenantId, config.CustomerId, config.PartitionId,
                    item.LocksetExternalId + ":",
                    "Performing Lockset status check.");

                var online = await CheckLockOnlineAsync(
                    plan.TenantId, plan.IntegrationKey, plan.GatewayExternalId,
                    item.LocksetExternalId, plan.IntegrationConfigId, config.ConfigJson, ct);

                // When the lock is offline, the item and every still-pending sibling for that lock
                // are failed in one save. Retrying is switched off, so the caller does not keep
                // hitting an unreachable lock.
                if (!online)
                {
                    var reason = "Lockset unreachable — status check failed.";

                    await _reporter.TableUpdateStatus(
                        plan.TenantId, config.CustomerId, config.PartitionId,
                        item.LocksetExternalId + ":",
                        "Lockset unreachable — status check failed.", true, true);

                    _logger.LogWarning("Lockset offline, canceling items. Lockset={Lock} JobId={JobId}",
                        item.LocksetExternalId, item.LocksetJobId);

                    item.Status = IntegrationJobItemStatus.Failed;
                    item.ErrorDetail = reason;
                    item.ProcessedAt = now;

                    await FailRemainingItemsAsync(db, item, reason, now, ct);
                    await db.SaveChangesAsync(ct);

                    return ApplyResult.Fail(reason, temporary: false);
                }

                _logger.LogDebug("Lockset online. Lockset={Lock}", item.LocksetExternalId);
            }

            // The SyncMode stored on the item chooses the path. ApplyScheduleAsync may switch an
            // incremental item to FullConfigure partway through, but it then calls the full path
            // itself.
            if (item.SyncMode == LocksetJobSyncMode.FullConfigure)
                await ApplyFullConfigureAsync(db, item, plan, session, now, ct);
            else
                await ApplyIncrementalAsync(db, item, plan, session, now, ct);

            // Handlers that leave the item waiting have already saved their pending rows and
            // status, so a second save is skipped. Any other outcome is saved here, and a stale
            // ErrorDetail is cleared unless the item failed.
            if (item.Status != IntegrationJobItemStatus.WaitingCompletionResult)
            {
                item.ProcessedAt = now;
                // Skipped items keep their reason as well as failed ones? No: only Failed keeps
                // ErrorDetail, so a Skip reason such as "Schedule unchanged." is cleared on this
                // save.
                if (item.Status != IntegrationJobItemStatus.Failed)
                    item.ErrorDetail = null;
                await db.SaveChangesAsync(ct);
            }

            // Handlers mark failures without touching siblings. The cascade to the lock's other
            // Pending items happens here, and needs its own save because the item was already
            // saved above.
            if (item.Status == IntegrationJobItemStatus.Failed)
            {
                _logger.LogWarning("Item failed, canceling remaining items. ItemId={Id} Lockset={Lock} RecordType={RT} Error={Err}", item.Id, item.LocksetExternalId, item.RecordType, item.ErrorDetail);
                await FailRemainingItemsAsync(db, item, item.ErrorDetail ?? "Previous item failed.", now, ct);
                await db.SaveChangesAsync(ct);
            }

            // WaitingCompletionResult returns Accepted with the item id for later confirmation.
            // Any status not listed, such as Success, maps to Ok.
            return item.Status switch
            {
                IntegrationJobItemStatus.WaitingCompletionResult => ApplyResult.Accepted(item.Id),
                IntegrationJobItemStatus.Skip                    => ApplyResult.Skip(),
                IntegrationJobItemStatus.Failed                  => ApplyResult.Fail(item.ErrorDetail ?? "Failed", temporary: false),
                _                                                => ApplyResult.Ok()
            };
        }
        catch (Exception ex)
        {
            // The message is truncated to 4000 characters before it goes into ErrorDetail, the
            // operator report and the result. For example, a 5000-character message keeps only its
            // first 4000 characters.
            var errorMsg = Truncate(UserFacingError(ex), 4000);
            item.Status = IntegrationJobItemStatus.Failed;
            item.ErrorDetail = errorMsg;
            item.ProcessedAt = now;

            _logger.LogInformation(ex, "ApplyAsync exception. ItemId={Id} Lockset={Lock} RecordType={RT}", item.Id, item.LocksetExternalId, item.RecordType);

            await _reporter.TableUpdateStatus(
                plan.TenantId, config.CustomerId, config.PartitionId,
                item.LocksetExternalId + ":",
                "Error: " + errorMsg, isError: true);

            // The cascaded reason gets the "Error: " prefix. FailRemainingItemsAsync adds
            // "Canceled — " in front of it, so each sibling reads "Canceled — Error: …".
            await FailRemainingItemsAsync(db, item, "Error: " + errorMsg, now, ct);
            await db.SaveChangesAsync(ct);

            // This is the only retryable failure. Handled failures returned through the switch
            // above are marked not retryable.
            return ApplyResult.Fail(errorMsg, temporary: true);
        }
    }
    
    /// <summary>
    /// Marks every Pending item of the same job and lock, other than the trigger item, as Failed.
    /// Items already Running, Waiting, Skip or Success are left alone. It only changes tracked
    /// entities, so the caller must save afterwards.
    /// </summary>
    private static async Task FailRemainingItemsAsync(
    MainDatabaseContext db,
    LocksetIntegrationJobItem triggerItem,
    string reason,
    DateTime now,
    CancellationToken ct)
{
    var remaining = await db.LocksetIntegrationJobItems
        .Where(i =>
            i.LocksetJobId == triggerItem.LocksetJobId &&
            i.LocksetExternalId == triggerItem.LocksetExternalId &&
            i.Id != triggerItem.Id &&
            i.Status == IntegrationJobItemStatus.Pending)
        .ToListAsync(ct);

    // An early exit for the common case of no siblings. The loop below would do nothing on an
    // empty list anyway.
    if (remaining.Any() == false) return;

    foreach (var ri in remaining)
    {
        ri.Status = IntegrationJobItemStatus.Failed;
        ri.ErrorDetail = "Canceled — " + reason;
        ri.ProcessedAt = now;
    }
}

    // ================= INCREMENTAL SYNC =================
    private Task ApplyIncrementalAsync(MainDatabaseContext db,
        LocksetIntegrationJobItem item, ConfigApplyPlan plan, DormaApiSession session, DateTime now, CancellationToken ct)
    {
        // RecordType strings choose the handler. An unknown value throws
        // InvalidOperationException, which ApplyAsync catches and turns into a retryable failure
        // that also fails the sibling items.
        return item.RecordType switch
        {
            "Settings"        => ApplySettingsAsync(db, item, plan,session, now, ct),
            "Schedule"        => ApplyScheduleAsync(db, item, plan,session, now, ct),
            "Holiday"         => ApplyHolidayAsync(db, item,plan, session, now, ct),
            "Timezone"        => ApplyTimezoneAsync(db, item,plan, session, now, ct),
            "CredentialBatch" => ApplyCredentialBatchAsync(db, item,plan, session, now, ct),
            _ => throw new InvalidOperationException($"Unknown RecordType: {item.RecordType}")
        };
    }
    
  /// <summary>
  /// Sends settings that were staged beforehand as an unconfirmed pending-configure row for this
  /// item. This handler reuses that row instead of adding a new one, and only stamps SentAt and
  /// ExpiresAt on it after the post returns.
  /// </summary>
  private async Task ApplySettingsAsync(MainDatabaseContext db,LocksetIntegrationJobItem item,ConfigApplyPlan plan,DormaApiSession session, DateTime now, CancellationToken ct)
{
    var lockId = item.LocksetExternalId;

    // Used only for operator reporting. A null config just suppresses the timeout report.
    var config = await db.LocksetIntegrationConfigs
        .FirstOrDefaultAsync(d => d.Id == plan.IntegrationConfigId, ct);

    // Handler tarafından kaydedilen pending configure
    var pending = await db.LocksetIntegrationPendingConfigures
        .FirstOrDefaultAsync(p =>
            p.JobItemId  == item.Id     &&
            p.RecordType == "Settings"  &&
            p.ConfirmedAt == null, ct);

    // A missing pending row and an empty DataJson both land in the empty-payload failure below.
    // Because of this, pending is never null once the code gets past that check.
    string deviceSetting = pending?.DataJson;

    if (string.IsNullOrWhiteSpace(deviceSetting))
    {
        item.Status = IntegrationJobItemStatus.Failed;
        item.ErrorDetail = "Settings payload is empty.";
        return;
    }

    // Malformed JSON throws from here rather than returning null. That exception escapes to
    // ApplyAsync and becomes a retryable failure, while a literal "null" payload takes the branch
    // below.
    var request = JsonSerializer.Deserialize<UpdateLockSettingsRequest>(deviceSetting);

    if (request is null)
    {
        item.Status = IntegrationJobItemStatus.Failed;
        item.ErrorDetail = "Settings payload could not be parsed.";
        return;
    }

    // CommandID carries the job item id, which links the lock's later reply back to this item.
    var dto = new LockSettingsCommandDTO
    {
        CommandID             = item.Id,
        DoorName              = request.DoorName ?? "Example",
        FunctionType          = request.FunctionType,
        UnlockTime            = request.UnlockTime,
        TamperCount           = request.TamperCount,
        ShuntTimer            = request.ShuntTimer,
        ManualPassageDuration = request.ManualPassageDuration,
        DoorHeldOpenTime      = request.DoorHeldOpenTime
    };

    var json = JsonSerializer.Serialize(dto);

    _logger.LogInformation("Settings request body: {Json}", json);

    // 3. HTTP timeout
    try
    {
        // The command result is not inspected. Only a timeout is handled here, and any other
        // exception propagates to ApplyAsync's catch.
        await session.PostAsync<CommandResultDTO>(
            DormaEndpoints.LockUpdateSettings(lockId), dto, ct);
    }
    catch (TaskCanceledException)
    {
        // This path does not save. ApplyAsync saves the failed status and then cascades the
        // failure to the siblings.
        item.Status      = IntegrationJobItemStatus.Failed;
        item.ErrorDetail = "HTTP timeout — lock did not respond.";

        _logger.LogWarning("Settings HTTP timeout. Lockset={Lock}", lockId);

        if (config is not null)
            await _reporter.TableUpdateStatus(plan.TenantId,
                config.CustomerId,
                config.PartitionId,
                lockId + ":",
                "Settings update timed out — lock did not respond.",
                isError: true);

        return;
    }

    // 4. Sent → Pending configure güncelle
    pending.SentAt    = now;
    pending.ExpiresAt = now.AddMinutes(ConfirmationTimeoutMinutes);
    item.Status = IntegrationJobItemStatus.WaitingCompletionResult;
    item.ProcessedAt = now;

    // Saved here because ApplyAsync skips saving items that are left in WaitingCompletionResult.
    await db.SaveChangesAsync(ct);

    _logger.LogInformation("Settings sent. Lockset={Lock}", lockId);
}

    /// <summary>
    /// Decides whether the lock's schedules changed. Schedules are never sent on their own: any
    /// change, or a forced update, turns this item into a full configure and runs it in place.
    /// </summary>
    private async Task ApplyScheduleAsync(MainDatabaseContext db,
        LocksetIntegrationJobItem item,ConfigApplyPlan plan, DormaApiSession session, DateTime now, CancellationToken ct)
    {
        var lockId = item.LocksetExternalId;
        var config = await db.LocksetIntegrationConfigs.FirstOrDefaultAsync(d=>d.Id == plan.IntegrationConfigId, ct);
        if (config is null)
        {
            item.Status = IntegrationJobItemStatus.Failed;
            item.ErrorDetail = "IntegrationConfig not found.";
            _logger.LogInformation("IntegrationConfig not found. ConfigId={Id}", plan.IntegrationConfigId);
            return;
        }
        
        // Takes the first non-deleted door whose external device id matches the lock. If there is
        // no door, the DoorTimeZone check below treats it the same as having no time zone.
        var door = await db.LocksetIntegrationDoors
            .Where(d => d.ExternalDeviceId == lockId && d.DeletedOn == null)
            .FirstOrDefaultAsync(ct);

        // Binds dtzId only when a door exists and its DoorTimeZoneId has a value, and skips
        // otherwise. The skip reason stays on the item, although ApplyAsync clears it on save.
        if (door?.DoorTimeZoneId is not { } dtzId)
        {
            item.Status = IntegrationJobItemStatus.Skip;
            item.ErrorDetail = "No DoorTimeZone configured.";
            await _reporter.TableUpdateStatus(plan.TenantId, config.CustomerId, config.PartitionId,    lockId + ":",
                "No DoorTimeZone configured — schedule skipped.");
            return;
        }

        var schedules = await _payloadProvider.BuildSchedulesAsync(db, dtzId, door, ct);
        var snapshot = await db.LocksetIntegrationSnapshots
            .FirstOrDefaultAsync(s =>
                s.LocksetExternalId == lockId &&
                s.RecordType == LocksetSnapshotRecordType.Schedule, ct);

        // Skips only when the lock was never configured for schedules and there is nothing to
        // send. With an existing snapshot, an empty schedule list still goes on to the hash
        // comparison.
        if (snapshot is null && !schedules.Any())
        {
            item.Status = IntegrationJobItemStatus.Skip;
            item.ErrorDetail = "Door is fully locked — no accessible schedules.";
            await _reporter.TableUpdateStatus(plan.TenantId, config.CustomerId, config.PartitionId,
                lockId + ":", "Door is fully locked — no accessible schedules.");
            return;
        }

        // Reaching the limit only warns the operator. The list is sent as built.
        if (schedules.Count == MaxSchedules)
        {
            _logger.LogInformation(
                "Schedule count hit the E-Plex limit of {Max}. Some user spans may have been truncated. Lock={Lock}",
                MaxSchedules, lockId);

            await _reporter.TableUpdateStatus(
                plan.TenantId,config.CustomerId, config.PartitionId, lockId + ":",
                $"Warning: E-Plex supports max {MaxSchedules} " +
                "schedules. Some spans may have been truncated.");
        }

        var newHash = DormaHashProvider.Schedules(schedules);

        // An unchanged hash skips unless the operation is ForceUpdate. A null snapshot compares
        // null with the new hash, so a lock with no snapshot always proceeds.
        if (snapshot?.DataHash == newHash && item.Operation != LocksetJobOperation.ForceUpdate)
        {
            item.Status = IntegrationJobItemStatus.Skip;
            item.ErrorDetail = "Schedule unchanged.";
            await _reporter.TableUpdateStatus(
                plan.TenantId,config.CustomerId,config.PartitionId,lockId + ":",
                "Schedule unchanged. Operation skipped.");
            _logger.LogDebug("Schedule unchanged, skipping. Lock={Lock}", lockId);
            return;
        }

        _logger.LogInformation("Schedule changed, triggering FullConfig. Lock={Lock}", lockId);

        await _reporter.TableUpdateStatus(
            plan.TenantId,config.CustomerId,config.PartitionId,lockId + ":",
            "Schedule changed — switching to full configuration.");

        // Skip pending items for same lockset so config is not applied twice
        var pendingOthers = await db.LocksetIntegrationJobItems
            .Where(i =>
                i.LocksetJobId        == item.LocksetJobId &&
                i.LocksetExternalId   == lockId            &&
                i.Id                  != item.Id           &&
                i.Status              == IntegrationJobItemStatus.Pending)
            .ToListAsync(ct);

        // Other pending items for this lock in this job are marked Skip, not Failed, because the
        // full configure carries their data. Being Skip, they are also not touched by the failure
        // cascade if the full configure fails.
        foreach (var other in pendingOthers)
        {
            other.Status = IntegrationJobItemStatus.Skip;
            other.ErrorDetail = "Skipped — FullConfig triggered by schedule change.";
        }

        // Rewriting the item's mode and type is saved later by ApplyAsync or by the full path, so
        // the item is recorded as a FullConfig item.
        item.SyncMode = LocksetJobSyncMode.FullConfigure;
        item.RecordType = LocksetJobRecordType.FullConfig;
        await ApplyFullConfigureAsync(db, item, plan, session, now, ct);
    }

    /// <summary>
    /// Sends the lock's holiday list when its hash differs from the stored snapshot or the
    /// operation is ForceUpdate. It then records one pending row for later confirmation.
    /// </summary>
    private async Task ApplyHolidayAsync(
        MainDatabaseContext db, LocksetIntegrationJobItem item,ConfigApplyPlan plan, DormaApiSession session, DateTime now, CancellationToken ct)
    {
        var lockId = item.LocksetExternalId;

        var config = await db.LocksetIntegrationConfigs.FirstOrDefaultAsync(d=>d.Id == plan.IntegrationConfigId, ct);
        if (config is null)
        {
            item.Status = IntegrationJobItemStatus.Failed;
            item.ErrorDetail = "IntegrationConfig not found.";
            _logger.LogError( "IntegrationConfig not found. ConfigId={Id}", plan.IntegrationConfigId);
            return;
        }
        
        var door = await db.LocksetIntegrationDoors
            .Where(d => d.ExternalDeviceId == lockId && d.DeletedOn == null)
            .FirstOrDefaultAsync(ct);

        // A door without a holiday group, or no matching door at all, gives an empty list. That
        // list is hashed and sent like any other.
        var holidays = door?.HolidayTimeZoneGroupId is { } htgId
            ? await _payloadProvider.BuildHolidaysAsync(db,htgId, ct)
            : new List<LockHolidayDTO>();
        var newHash = DormaHashProvider.Holidays(holidays);

        var snapshot = await db.LocksetIntegrationSnapshots
            .FirstOrDefaultAsync(s => s.LocksetExternalId == lockId && s.RecordType  == LocksetSnapshotRecordType.Holiday, ct);

        if (snapshot?.DataHash == newHash && item.Operation != LocksetJobOperation.ForceUpdate)
        {
            item.Status = IntegrationJobItemStatus.Skip;
            item.ErrorDetail = "Holiday unchanged.";
            await _reporter.TableUpdateStatus(
                plan.TenantId,config.CustomerId, config.PartitionId,lockId + ":",
                "Holiday unchanged. Operation skipped.");

            _logger.LogDebug("Holiday unchanged, skipping. Lock={Lock}", lockId);
            return;
        }

        // The whole list goes in one command. Unlike credentials, holidays are not split into
        // chunks.
        var dto = new LockHolidaysCommandDTO { CommandID = item.Id, LockHolidays = holidays };

        try
        {
            await session.PostAsync<CommandResultDTO>(
                DormaEndpoints.LockUpdateHolidays(lockId), dto, ct);
        }
        catch (TaskCanceledException)
        {
            // Only timeouts are handled here. Other exceptions and a rejected result are not
            // inspected and fall to ApplyAsync.
            item.Status      = IntegrationJobItemStatus.Failed;
            item.ErrorDetail = "HTTP timeout — lock did not respond.";
            await _reporter.TableUpdateStatus(
                plan.TenantId,config.CustomerId, config.PartitionId,lockId + ":",
                "Holiday update timed out — lock did not respond.",
                isError: true);
            return;
        }

        // Only one pending row is added per lock, keyed by the lock id as RecordId. It carries the
        // new hash, so a confirmation can be matched against it.
        db.LocksetIntegrationPendingConfigures.Add(new LocksetIntegrationPendingConfigure
        {
            LocksetExternalId      = lockId,
            JobId                  = item.LocksetJobId,
            JobItemId              = item.Id,
            IntegrationConfigId  = plan.IntegrationConfigId,
            RecordType             = LocksetSnapshotRecordType.Holiday,
            RecordId               = lockId,
            DataHash               = newHash,
            SentAt                 = now,
            ExpiresAt              = now.AddMinutes(ConfirmationTimeoutMinutes)
        });

        item.Status  = IntegrationJobItemStatus.WaitingCompletionResult;
        item.ProcessedAt = now;
        await db.SaveChangesAsync(ct);
        _logger.LogInformation("Holidays sent. Lockset={Lock} Count={C}", lockId, holidays.Count);
    }

    /// <summary>
    /// Syncs the lock clock through the set-date-time service. Unlike the other handlers, it
    /// handles every exception itself, so time-sync failures never reach ApplyAsync's retryable
    /// path. It finishes as Success with no pending row.
    /// </summary>
    private async Task ApplyTimezoneAsync(
        MainDatabaseContext db, LocksetIntegrationJobItem item, ConfigApplyPlan plan, DormaApiSession session, DateTime now, CancellationToken ct)
    {
        var lockId = item.LocksetExternalId;
        
        var config = await db.LocksetIntegrationConfigs.FirstOrDefaultAsync(d=>d.Id == plan.IntegrationConfigId);
        if (config is null)
        {
            item.Status = IntegrationJobItemStatus.Failed;
            item.ErrorDetail = "IntegrationConfig not found.";
            _logger.LogError( "IntegrationConfig not found. ConfigId={Id}", plan.IntegrationConfigId);
            return;
        }
        try
        {
            // The hash comes from the current time, and the comparison has no ForceUpdate bypass.
            // Whether the item skips depends only on DormaHashProvider.DateTime matching the
            // stored snapshot.
            var newHash = DormaHashProvider.DateTime(_timeProvider.Now());

            var snapshot = await db.LocksetIntegrationSnapshots
                .FirstOrDefaultAsync(s =>
                    s.LocksetExternalId == lockId &&
                    s.RecordType == LocksetSnapshotRecordType.Timezone, ct);

            if (snapshot?.DataHash == newHash)
            {
                item.Status = IntegrationJobItemStatus.Skip;
                item.ErrorDetail = "Time Zone unchanged.";
                await _reporter.TableUpdateStatus(
                    plan.TenantId,
                    config.CustomerId, config.PartitionId, lockId + ":",
                    "Lockset Timezone is already up to date.");

                _logger.LogDebug("Schedule unchanged, skipping. Lock={Lock}", lockId);
                return;
            }
         
            // The sync is given plan.ConfigJson, whereas the other handlers use the session that
            // was built from config.ConfigJson.
            var success = await _setDateTime.SyncLocksetTimeAsync(plan.IntegrationConfigId,lockId, plan.ConfigJson, ct);

            if (!success)
            {
                item.Status      = IntegrationJobItemStatus.Failed;
                item.ErrorDetail = "SetDateTime failed — lock did not respond.";
                return;
            }
        }
        catch (TaskCanceledException)
        {
            item.Status      = IntegrationJobItemStatus.Failed;
            item.ErrorDetail = "HTTP timeout — lock did not respond.";
            return;
        }
        catch (Exception ex)
        {
            // The full error is kept on the item up to 4000 characters, while the operator report
            // uses at most 200. For example, a 300-character message is stored whole but reported
            // cut down to 200.
            var errorMsg = UserFacingError(ex);
            item.Status     = IntegrationJobItemStatus.Failed;
            item.ErrorDetail = Truncate(errorMsg, 4000);
            await _reporter.TableUpdateStatus(plan.TenantId,
                config.CustomerId, config.PartitionId,lockId + ":",
                "Time Zone sync failed — " + Truncate(errorMsg, 200), isError: true);
            return;
        }

        // No pending row is added here, so this item completes at once. ApplyAsync saves the
        // Success status.
        item.Status = IntegrationJobItemStatus.Success;
        _logger.LogInformation("Time Zone set. Lockset={Lock}", lockId);
    }

    /// <summary>
    /// Adds or removes credentials in chunks of 25 by comparing the desired list against the lock's
    /// credential snapshots. Each call sends one chunk and records its pending rows. It then makes
    /// sure enough Pending CredentialBatch items exist to carry the remaining chunks.
    /// </summary>
    private async Task ApplyCredentialBatchAsync(MainDatabaseContext db, LocksetIntegrationJobItem item, ConfigApplyPlan plan, DormaApiSession session, DateTime now, CancellationToken ct)
{
    // This is the full count of work found before chunking. EnsureRemainingBatchMarkersAsync uses
    // it to work out how many further batches are needed.
    int outstanding;
    var lockId = item.LocksetExternalId;

    var config = await db.LocksetIntegrationConfigs.FirstOrDefaultAsync(d => d.Id == plan.IntegrationConfigId, ct);

    var isRemoval = item.Operation == LocksetJobOperation.Delete;

    List<LockCredentialDTO> desired;
    try
    {
        // Only InvalidOperationException from building the payload is turned into a handled
        // failure. Any other exception propagates to ApplyAsync.
        var payload = await _payloadProvider.BuildFullPayloadInternalAsync(
            db, lockId, plan.IntegrationConfigId, ct);
        desired = payload.LockCredentials;
    }
    catch (InvalidOperationException ex)
    {
        item.Status = IntegrationJobItemStatus.Failed;
        item.ErrorDetail = "Credential payload invalid — " + ex.Message;
        _logger.LogWarning(ex,
            "Credential batch payload build failed. Lockset={Lock}", lockId);

        await ReportAsync(plan, config, lockId,
            "Credential update failed — invalid credential data.", isError: true);
        return;
    }

    var snapshots = await db.LocksetIntegrationSnapshots
        .Where(s => s.LocksetExternalId == lockId
                 && s.RecordType == LocksetSnapshotRecordType.Credential)
        .ToListAsync(ct);

    var expiry = now.AddMinutes(ConfirmationTimeoutMinutes);

    if (isRemoval)
    {
        // Snapshots whose RecordId is no longer among the desired credential ids are stale. For
        // example, snapshots {1,2,3} against desired {1} make {2,3} stale.
        var desiredIds       = desired.Select(c => c.Id.ToString()).ToHashSet();
        var stale            = snapshots.Where(s => !desiredIds.Contains(s.RecordId)).ToList();

        if (stale.Count == 0)
        {
            item.Status = IntegrationJobItemStatus.Skip;
            item.ErrorDetail = "No credentials to remove.";
            return;
        }

        // Snapshots that already store a 16-character hex are used directly, and the others are
        // looked up through their card record.
        var (resolved, unresolved) = await ResolveCredentialHexesAsync(db, stale, ct);

        // Unresolvable cards are recorded on the item but do not stop the removal of the cards
        // that resolved.
        if (unresolved.Count > 0)
        {
            _logger.LogWarning(
                "Credential removal skipped — hex unresolvable. Lockset={Lock} Cards=[{Cards}]",
                lockId, string.Join(",", unresolved));

            item.ErrorDetail = Truncate(
                "Hex unresolvable for card(s): " + string.Join(",", unresolved), 4000);
        }

        // Counts only resolved cards, because unresolved ones can never be sent and must not
        // create extra batch items.
        outstanding = resolved.Count;

        // Skip here is paired with an error-style report, since the cards still exist in the
        // snapshot but cannot be removed.
        if (resolved.Count == 0)
        {
            item.Status = IntegrationJobItemStatus.Skip;

            await ReportAsync(plan, config, lockId,
                "Credential removal skipped — card data no longer available.", isError: true);
            return;
        }

        // Always the first 25 of the resolved list in its current order. Later batch items
        // recompute the list when they run.
        var chunkRemoval = resolved.Take(MaxCredentialsPerCommand).ToList();

        await ReportAsync(plan, config, lockId,
            $"Removing {chunkRemoval.Count} credential(s) from lockset...");

        var removeBody = new RemoveLockCredentialsCommandDTO
        {
            CommandID      = item.Id,
            CredentialsHex = chunkRemoval.Select(x => x.Hex).ToList()
        };

        // A false return means PostCredentialBatchAsync already set the failure and reported it,
        // so nothing is recorded.
        if (!await PostCredentialBatchAsync(item, plan, session, config,
                DormaEndpoints.LockRemoveCredentials(lockId), removeBody,
                chunkRemoval.Select(x => x.RecordId).ToList(),
                isRemoval: true, ct))
            return;

        // Each removed card gets a pending row with the DataHash marker "DELETE". ExternalId holds
        // its hex, so the confirmation can tell removals from additions.
        foreach (var (recordId, hex) in chunkRemoval)
            db.LocksetIntegrationPendingConfigures.Add(new LocksetIntegrationPendingConfigure
            {
                LocksetExternalId    = lockId,
                JobId                = item.LocksetJobId,
                JobItemId            = item.Id,
                IntegrationConfigId  = plan.IntegrationConfigId,
                RecordType           = LocksetSnapshotRecordType.Credential,
                RecordId             = recordId,
                ExternalId           = hex,
                DataHash             = "DELETE",
                SentAt               = now,
                ExpiresAt            = expiry
            });

        _logger.LogInformation(
            "Credential removal batch sent. Lockset={Lock} Count={Count}", lockId, chunkRemoval.Count);
    }
    else
    {
        // ToDictionary throws on duplicate RecordIds. Snapshots are expected to hold one
        // credential row per record for each lock.
        var hashByRecordId = snapshots.ToDictionary(
            s => s.RecordId, s => s.DataHash);
        var force = item.Operation == LocksetJobOperation.ForceUpdate;

        // A forced update resends each credential once per job: credentials already sent by an
        // earlier batch item of this job are not forced again.
        var sentInJob = force
            ? (await db.LocksetIntegrationPendingConfigures
                .Where(p => p.JobId == item.LocksetJobId
                         && p.LocksetExternalId == lockId
                         && p.RecordType == LocksetSnapshotRecordType.Credential
                         && p.JobItemId != item.Id
                         && p.DataHash != "DELETE")
                .Select(p => p.RecordId)
                .ToListAsync(ct)).ToHashSet()
            : new HashSet<string>();

        // A credential counts as changed when the operation is forced, when it has no snapshot, or
        // when its hash differs. For example, 30 desired credentials with 28 matching hashes give
        // 2 to send.
        var changed = desired
            .Select(cred => (Cred: cred, Hash: DormaHashProvider.Credential(cred)))
            .Where(x =>
                (force && !sentInJob.Contains(x.Cred.Id.ToString())) ||
                !hashByRecordId.TryGetValue(x.Cred.Id.ToString(), out var stored) ||
                stored != x.Hash)
            .ToList();

        outstanding = changed.Count;

        if (changed.Count == 0)
        {
            item.Status = IntegrationJobItemStatus.Skip;
            item.ErrorDetail = "Credentials unchanged.";
            await ReportAsync(plan, config, lockId,
                "Credential List unchanged. Operation skipped.");
            return;
        }

        // Sends the first 25 changed credentials. With 60 changed, this call sends 25 and leaves
        // 35 for later batch items.
        var chunk = changed.Take(MaxCredentialsPerCommand).ToList();
        await ReportAsync(plan, config, lockId, $"Sending {chunk.Count} credential(s) to lockset...");

        var body = new LockCredentialsCommandDTO
        {
            CommandID       = item.Id,
            LockCredentials = chunk.Select(x => x.Cred).ToList()
        };

        if (!await PostCredentialBatchAsync(item, plan, session, config,
                DormaEndpoints.LockAddCredentials(lockId), body,
                chunk.Select(x => x.Cred.Id.ToString()).ToList(), isRemoval: false, ct))
            return;

        // Each pending row stores the hash that was sent, so a later confirmation can compare it
        // with what the lock reports.
        foreach (var (cred, hash) in chunk)
            db.LocksetIntegrationPendingConfigures.Add(new LocksetIntegrationPendingConfigure
            {
                LocksetExternalId    = lockId,
                JobId                = item.LocksetJobId,
                JobItemId            = item.Id,
                IntegrationConfigId  = plan.IntegrationConfigId,
                RecordType           = LocksetSnapshotRecordType.Credential,
                RecordId             = cred.Id.ToString(),
                ExternalId           = cred.Hex,
                DataHash             = hash,
                SentAt               = now,
                ExpiresAt            = expiry
            });

        _logger.LogInformation(
            "Credential batch sent. Lockset={Lock} Count={Count}", lockId, chunk.Count);
    }

    // Both branches reach here only after a successful post. Every skip or failure path has
    // already returned.
    item.Status = IntegrationJobItemStatus.WaitingCompletionResult;
    item.ProcessedAt = now;

    // Uses the outstanding count from before chunking. With 60 outstanding, 35 remain, which needs
    // two more batches of 25.
    await EnsureRemainingBatchMarkersAsync(db, item, outstanding, now, ct);

    // This single save writes the pending rows, the new status and any new batch item together.
    await db.SaveChangesAsync(ct);
}

    /// <summary>
    /// Posts one credential command and turns a rejection or a timeout into a failed item plus an
    /// operator report, returning false. Other exceptions propagate to the caller. memberIds is
    /// used only for log and error text.
    /// </summary>
    private async Task<bool> PostCredentialBatchAsync(
    LocksetIntegrationJobItem item,
    ConfigApplyPlan plan,
    DormaApiSession session,
    LocksetIntegrationConfig? config,
    string endpoint,
    object body,
    IReadOnlyList<string> memberIds,
    bool isRemoval,
    CancellationToken ct)
    {
        var verb    = isRemoval ? "removal" : "update";
        var members = string.Join(",", memberIds);

        try
        {
            var result = await session.PostAsync<CommandResultDTO>(endpoint, body, ct);

            // As with settings, only IsSuccess false with a nonzero ErrorCode is treated as
            // rejection. Anything else is logged as accepted.
            if (!result.IsSuccess && result.ErrorCode != 0)
            {
                item.Status = IntegrationJobItemStatus.Failed;
                    item.ErrorDetail = Truncate(
                        $"E-Plex rejected the credential batch — ErrorCode={result.ErrorCode} " +
                        $"{result.ErrorString}. Cards: {members}", 4000);

                _logger.LogWarning(
                    "Credential batch rejected. Lockset={Lock} Count={Count} Status={Status} " +
                    "ErrorCode={Code} Error={Error} Cards=[{Cards}]",
                    item.LocksetExternalId, memberIds.Count,
                    result.Status, result.ErrorCode, result.ErrorString, members);

                await ReportAsync(plan, config, item.LocksetExternalId,
                    "Credential " + verb + " failed — " + result.ErrorString, isError: true);
                return false;
            }

            _logger.LogInformation(
                "Credential batch accepted. Lockset={Lock} Count={Count} Status={Status} ErrorCode={Code}",
                item.LocksetExternalId, memberIds.Count,
                result.Status, result.ErrorCode);
            return true;
        }
        catch (TaskCanceledException)
        {
            item.Status = IntegrationJobItemStatus.Failed;
                item.ErrorDetail = Truncate(
                    "HTTP timeout — lock did not respond. Cards: " + members, 4000);

            _logger.LogInformation(
                "Credential batch timeout. Lockset={Lock} Count={Count} Cards=[{Cards}]",
                item.LocksetExternalId, memberIds.Count, members);

            await ReportAsync(plan, config, item.LocksetExternalId,
                $"Credential {verb} timed out — {memberIds.Count} credential(s).", isError: true);
            return false;
        }
    }

    /// <summary>
    /// Returns the hex for each snapshot that can be resolved, plus the RecordIds that cannot. The
    /// card table is queried once, and only for snapshots that lack a stored hex.
    /// </summary>
    private async Task<(List<(string RecordId, string Hex)> Resolved, List<string> Unresolved)>
    ResolveCredentialHexesAsync(MainDatabaseContext db,List<LocksetIntegrationSnapshot> snapshots,CancellationToken ct)
    {
        var legacy = snapshots.Where(s => !IsCredentialHex(s.ExternalId)).ToList();
        var cards = new Dictionary<int, Card>();

        if (legacy.Count > 0)
        {
            // RecordIds that are not numbers are dropped from the query, so those snapshots end up
            // unresolved.
            var cardIds = legacy
                .Select(s => int.TryParse(s.RecordId, out var id) ? (int?)id : null)
                .Where(id => id.HasValue)
                .Select(id => id!.Value)
                .ToList();

            if (cardIds.Count > 0)
                cards = await db.Cards
                    .Where(c => cardIds.Contains(c.Id))
                    .ToDictionaryAsync(c => c.Id, ct);
        }

        var resolved   = new List<(string RecordId, string Hex)>();
        var unresolved = new List<string>();

        // Loops over all snapshots, not only the ones without a stored hex, so the resolved list
        // keeps the input order.
        foreach (var snap in snapshots)
        {
            if (IsCredentialHex(snap.ExternalId))
            {
                resolved.Add((snap.RecordId, snap.ExternalId!));
                continue;
            }

            string? hex = null;
            // Needs a numeric RecordId and a matching card. Both a missing card and a null hex
            // from ToCredentialHex leave the snapshot unresolved.
            if (int.TryParse(snap.RecordId, out var cardId)
                && cards.TryGetValue(cardId, out var card))
                hex = _payloadProvider.ToCredentialHex(card);

            if (hex == null)
                unresolved.Add(snap.RecordId);
            else
                resolved.Add((snap.RecordId, hex));
        }

        return (resolved, unresolved);
    }

    /// <summary>
    /// True only for exactly 16 characters that are all hex digits in either case. Null, an empty
    /// string, 15 characters or a non-hex character all give false.
    /// </summary>
    private static bool IsCredentialHex(string? value) =>
        value is { Length: 16 } && value.All(Uri.IsHexDigit);

    /// <summary>
    /// When this command carried more credentials than fit in one batch, adds a pending
    /// CredentialBatch marker for the remainder unless enough markers are already pending.
    /// </summary>
    private static async Task EnsureRemainingBatchMarkersAsync(
    MainDatabaseContext db,
    LocksetIntegrationJobItem item,
    int outstanding,
    DateTime now,
    CancellationToken ct)
    {
        // For example, with 60 outstanding this leaves 35 remaining after the 25 just sent, while
        // 25 or fewer outstanding return at once.
        var remaining = outstanding - MaxCredentialsPerCommand;
        if (remaining <= 0) return;

        // Counts Pending CredentialBatch items of the same job, lock and operation. This keeps
        // repeated calls from piling up duplicate markers.
        var pendingMarkers = await db.LocksetIntegrationJobItems
            .CountAsync(i =>
                i.LocksetJobId      == item.LocksetJobId &&
                i.LocksetExternalId == item.LocksetExternalId &&
                i.RecordType        == LocksetJobRecordType.CredentialBatch &&
                i.Operation         == item.Operation &&
                i.Status            == IntegrationJobItemStatus.Pending, ct);

        // This is ceiling division: 35 remaining gives (35+24)/25 = 2 batches, and 25 remaining
        // gives exactly 1.
        var needed = (remaining + MaxCredentialsPerCommand - 1) / MaxCredentialsPerCommand;
        // At most one marker is added per call. When that marker runs, it calls back here and adds
        // the next one if work still remains.
        if (pendingMarkers >= needed) return;

        // The new item is incremental and keeps the RecordId and Operation of the current item, so
        // it is routed back to ApplyCredentialBatchAsync. The caller saves it.
        db.LocksetIntegrationJobItems.Add(new LocksetIntegrationJobItem
        {
            LocksetJobId      = item.LocksetJobId,
            LocksetExternalId = item.LocksetExternalId,
            RecordType        = LocksetJobRecordType.CredentialBatch,
            RecordId          = item.RecordId,
            Operation         = item.Operation,
            SyncMode          = LocksetJobSyncMode.Incremental,
            Status            = IntegrationJobItemStatus.Pending,
            CreatedAt         = now
        });
    }
    
    /// <summary>
    /// Reports progress to operators under the key lockId plus ":". It does nothing when the config
    /// is null, so callers never need to check for null.
    /// </summary>
    private Task ReportAsync(ConfigApplyPlan plan, LocksetIntegrationConfig? config, string lockId, string message, bool isError = false)
    {
        if (config is null) return Task.CompletedTask;
        return _reporter.TableUpdateStatus(
            plan.TenantId, config.CustomerId, config.PartitionId,
            lockId + ":", message, isError);
    }

    /// <summary>
    /// Null or empty input comes back unchanged. A longer string keeps its first max characters.
    /// </summary>
    private static string Truncate(string s, int max) =>
        string.IsNullOrEmpty(s) || s.Length <= max ? s : s.Substring(0, max);

    /// <summary>
    /// Operators see the API exception's Description when one is available, and otherwise the plain
    /// exception message.
    /// </summary>
    private static string UserFacingError(Exception ex) =>
        ex is DormaApiException apiEx ? apiEx.Description : ex.Message;

    // ================= FULL CONFIGURE =================
    private async Task ApplyFullConfigureAsync(
        MainDatabaseContext db, LocksetIntegrationJobItem item,
        ConfigApplyPlan plan, DormaApiSession session, DateTime now, CancellationToken ct)
    {
        var lockId = item.LocksetExternalId;

        // If the lock is in a Lockdown or Unlock override, the cached status gets
        // TransferringUntil set ten minutes ahead before anything is sent. It is not reset
        // afterwards, even when the send fails or is skipped.
        var stateBefore = _statusStore.GetLock(plan.TenantId, plan.IntegrationKey, plan.GatewayExternalId, lockId);
        var overrideRunning = stateBefore?.OverrideMode is "Lockdown" or "Unlock";
        if (overrideRunning)
            _statusStore.UpsertLock(stateBefore! with
            {
                TransferringUntil = now.AddMinutes(10)
            });

        var config = await db.LocksetIntegrationConfigs
            .FirstOrDefaultAsync(c => c.Id == plan.IntegrationConfigId, ct);

        // Builds the whole payload of credentials, schedules and holidays for the lock. CommandID
        // is set on it further down.
        var payload = await _payloadProvider.BuildFullPayloadAsync(
            plan.TenantId, lockId, plan.IntegrationConfigId, ct);

        // Skips when there are no schedules and no credential of Type 5 or 0. With schedules
        // present, or with either credential type present, the send goes ahead.
        if (!payload.LockSchedules.Any() &&
            !payload.LockCredentials.Any(c => c.Type is 5 or 0))
        {
            item.Status = IntegrationJobItemStatus.Skip;
            item.ErrorDetail = "No schedules and no Master/Supervisor — FullConfig skipped.";
            _logger.LogInformation(
                "FullConfig skipped: no schedules and no Master/Supervisor credential. Lockset={Lock}",
                lockId);

            // On skip, the Schedule snapshot for this lock is upserted with the DataHash "SKIP".
            // That makes the snapshot exist, so ApplyScheduleAsync's check for a missing snapshot
            // with no schedules stops applying to this lock.
            var existingSnapshot = await db.LocksetIntegrationSnapshots
                .FirstOrDefaultAsync(s =>
                    s.LocksetExternalId == lockId &&
                    s.RecordType == LocksetSnapshotRecordType.Schedule &&
                    s.RecordId == lockId, ct);

            if (existingSnapshot is null)
            {
                db.LocksetIntegrationSnapshots.Add(new LocksetIntegrationSnapshot
                {
                    LocksetExternalId = lockId,
                    RecordType = LocksetSnapshotRecordType.Schedule,
                    RecordId = lockId,
                    ExternalId = null,
                    DataHash = "SKIP",
                    UpdatedAt = now
                });
            }
            else
            {
                existingSnapshot.DataHash = "SKIP";
                existingSnapshot.UpdatedAt = now;
            }

            // Saved here together with the Skip status. ApplyAsync saves again afterwards and
            // clears the skip reason.
            await db.SaveChangesAsync(ct);
            return;
        }

        // Master veya Supervisor yoksa ve schedule da yoksa skip edildi (yukarıda).
        // Schedule yok ama Master/Supervisor var → FullConfig göndermek mantıklı
        if (!payload.LockSchedules.Any())
        {
            _logger.LogInformation(
                "No user schedules but Master found — sending FullConfig with Master only. Lockset={Lock}",
                lockId);
        }

        // Ties the lock's completion reply to this job item.
        payload.CommandID = item.Id;

        if (config is not null)
            await _reporter.TableUpdateStatus(
                plan.TenantId, config.CustomerId, config.PartitionId,
                lockId + ":", "Sending full configuration to lockset...");

        try
        {
            // The result is not inspected. Pending rows are written whenever the post returns
            // without an exception.
            await session.PostAsync<CommandResultDTO>(
                DormaEndpoints.LockConfigure(lockId), payload, ct);

            var expiry = now.AddMinutes(ConfirmationTimeoutMinutes);

            // Every credential in the payload gets a pending row with its own hash, so each card
            // is confirmed separately.
            foreach (var cred in payload.LockCredentials)
            {
                db.LocksetIntegrationPendingConfigures.Add(new LocksetIntegrationPendingConfigure
                {
                    LocksetExternalId = lockId, JobId = item.LocksetJobId,
                    JobItemId = item.Id, IntegrationConfigId = plan.IntegrationConfigId,
                    RecordType = LocksetSnapshotRecordType.Credential,
                    RecordId = cred.Id.ToString(), ExternalId = cred.Hex,
                    DataHash = DormaHashProvider.Credential(cred),
                    SentAt = now, ExpiresAt = expiry
                });
            }

            // Only one Schedule row is added per lock. ExternalId holds the schedule count as
            // text, for example "3", or "0" when there is no list.
            db.LocksetIntegrationPendingConfigures.Add(new LocksetIntegrationPendingConfigure
            {
                LocksetExternalId = lockId, JobId = item.LocksetJobId,
                JobItemId = item.Id, IntegrationConfigId = plan.IntegrationConfigId,
                RecordType = LocksetSnapshotRecordType.Schedule,
                RecordId = lockId, ExternalId = payload.LockSchedules?.Count.ToString() ?? "0",
                DataHash = DormaHashProvider.Schedules(payload.LockSchedules),
                SentAt = now, ExpiresAt = expiry
            });

            // Only one Holiday row is added per lock. It carries the hash of the holiday list that
            // was sent.
            db.LocksetIntegrationPendingConfigures.Add(new LocksetIntegrationPendingConfigure
            {
                LocksetExternalId = lockId, JobId = item.LocksetJobId,
                JobItemId = item.Id, IntegrationConfigId = plan.IntegrationConfigId,
                RecordType = LocksetSnapshotRecordType.Holiday,
                RecordId = lockId,
                DataHash = DormaHashProvider.Holidays(payload.LockHolidays),
                SentAt = now, ExpiresAt = expiry
            });

            // Saved here because ApplyAsync skips saving items that are left waiting.
            item.Status = IntegrationJobItemStatus.WaitingCompletionResult;
            item.ProcessedAt = now;
            await db.SaveChangesAsync(ct);

            _logger.LogInformation(
                "FullConfigure sent. Lockset={Lock} Credentials={C} Schedules={S} Holidays={H}",
                lockId, payload.LockCredentials.Count,
                payload.LockSchedules.Count, payload.LockHolidays.Count);
        }
        catch (TaskCanceledException)
        {
            // Only timeouts are caught. Other exceptions reach ApplyAsync's catch, which fails
            // this item and its pending siblings.
            item.Status = IntegrationJobItemStatus.Failed;
            item.ErrorDetail = "HTTP timeout — lock did not respond.";

            _logger.LogInformation("FullConfigure HTTP timeout. Lockset={Lock}", lockId);

            if (config is not null)
                await _reporter.TableUpdateStatus(
                    plan.TenantId, config.CustomerId, config.PartitionId,
                    lockId + ":", "Full configuration timed out — lock did not respond.",
                    isError: true);
        }
    }
}
