/*
 * Finishes a lockset job once it ends. It reads the job and its items from the tenant database and
 * posts one status line per lockset and one for the gateway through the realtime reporter. It then
 * deletes the job's confirmed pending configurations and queues the gateway's oldest pending job
 * on the job channel. Each status post is caught and logged on its own, so a failed post never
 * blocks the cleanup or the next-job signal. Separate helpers reset a door's override state,
 * either to the schedule mode resolved in a fresh service scope or straight to free passage, and
 * return the realtime notifications to send.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Controllers.Gen1.Status;
using ProtectorNet.Db;
using ProtectorNet.Lockset.Abstract;
using ProtectorNet.Lockset.Abstract.Configuration;
using ProtectorNet.Lockset.Abstract.Events;
using ProtectorNet.Lockset.Abstract.Status;
using ProtectorNet.Lockset.IntegrationWorker.Status;
using ProtectorNet.Lockset.IntegrationEngine.Abstractions.Repositories;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.NCE;
using ProtectorNet.Notifications;
using ProtectorNet.StatusManager.Abstract;
using LocksetStatus = ProtectorNet.Lockset.Abstract.Status;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ProtectorNet.Health.Abstract;
using ProtectorNet.DateHelpers;

namespace ProtectorNet.Lockset.IntegrationWorker.Handlers;

/// <summary>
/// Handles canonical events that pass CanHandle; all collaborators arrive through the constructor
/// and are held for the handler's lifetime.
/// </summary>
public sealed class PendingConfigureEventHandler : ICanonicalEventHandler
{
    private readonly ITenantDatabaseLocator _dbLocator;
    private readonly IRealtimeNotificationReporter _reporter;
    private readonly ITimeProvider _timeProvider;
    private readonly ILogger<PendingConfigureEventHandler> _logger;
    private readonly LocksetIntegrationStatusStore _store;
    private readonly IStatusTracker _statusTracker;
    private readonly INotificationProcessor _notificationProcessor;
    private readonly IPanelDataManager _panelDataManager;
    private readonly IDeviceFeatureCache _featureCache;
    private readonly LocksetIntegrationStatusStore _statusStore;
    private readonly IServiceScopeFactory _scopeFactory;
    private readonly LocksetJobChannel _jobChannel;
    private readonly IDoorScheduleResolver _scheduleResolver;
    private readonly IOptionsMonitor<LocksetIntegrationOptions> _options;
    private string? _statusId;

    public PendingConfigureEventHandler(
        ITenantDatabaseLocator dbLocator, IRealtimeNotificationReporter reporter,
        ITimeProvider timeProvider, ILogger<PendingConfigureEventHandler> logger,
        LocksetIntegrationStatusStore store, IStatusTracker statusTracker,
        INotificationProcessor notificationProcessor, IPanelDataManager panelDataManager,
        IDeviceFeatureCache featureCache, LocksetIntegrationStatusStore statusStore,
        IServiceScopeFactory scopeFactory, LocksetJobChannel jobChannel,
        IDoorScheduleResolver scheduleResolver, IOptionsMonitor<LocksetIntegrationOptions> options)
    {
        _options = options;
        _dbLocator = dbLocator;
        _reporter = reporter;
        _timeProvider = timeProvider;
        _logger = logger;
        _store = store;
        _statusTracker = statusTracker;
        _notificationProcessor = notificationProcessor;
        _panelDataManager = panelDataManager;
        _featureCache = featureCache;
        _statusStore = statusStore;
        _scopeFactory = scopeFactory;
        _jobChannel = jobChannel;
        _scheduleResolver = scheduleResolver;
    }

    /// <summary>
    /// Accepts only DataTransfer events, whatever their payload.
    /// </summary>
    public bool CanHandle(CanonicalEvent ev) => ev.Type == CanonicalEventType.LocksetTransfer;

    /// <summary>
    /// A lock's transfer at 100 % confirms the command it names, whose id is the job item's id: the
    /// item's pending configurations are confirmed and become the lock's applied snapshot, the item
    /// succeeds, and the job is finished and reported once no item is left, or else signalled for
    /// its next item. Lower percentages and unknown commands change nothing.
    /// </summary>
    public async Task HandleAsync(CanonicalEvent ev, CancellationToken ct)
    {
        var percent = ev.States.FirstOrDefault(s => s.StateId == "TransferPercent")?.StateVal;
        var command = ev.States.FirstOrDefault(s => s.StateId == "CommandId")?.StateVal;
        if (percent != "100" || !int.TryParse(command, out var itemId) || itemId <= 0) return;

        await using var db = await _dbLocator.LocateDatabase(ev.TenantId);
        var now = _timeProvider.UtcNow();
        var item = await db.LocksetIntegrationJobItems.AsNoTracking().FirstOrDefaultAsync(i => i.Id == itemId, ct);
        if (item == null || item.Status != "WaitingCompletionResult") return;

        var pending = await db.LocksetIntegrationPendingConfigures
            .Where(p => p.JobItemId == itemId && p.ConfirmedAt == null)
            .ToListAsync(ct);
        foreach (var p in pending)
        {
            p.ConfirmedAt = now;
            await LocksetJobRepository.UpsertSnapshotAsync(db, p.LocksetExternalId, p.RecordType, p.RecordId,
                p.ExternalId ?? p.RecordId, p.DataHash, now, ct);
        }
        await db.SaveChangesAsync(ct);

        if (!await LocksetJobRepository.TrySetItemSuccessAsync(db, itemId, now, ct)) return;
        _logger.LogInformation("Lockset transfer confirmed. JobItemId={Id} Lockset={Lockset}", itemId, ev.LocksetExternalId);

        if (!await LocksetJobRepository.FinalizeJobAsync(db, item.LocksetJobId, now, ct))
        {
            _jobChannel.Enqueue(ev.TenantId, item.LocksetJobId);
            return;
        }
        var job = await db.LocksetIntegrationJobs.AsNoTracking().FirstAsync(j => j.Id == item.LocksetJobId, ct);
        var config = await db.LocksetIntegrationConfigs.AsNoTracking().FirstOrDefaultAsync(c => c.Id == job.IntegrationConfigId, ct);
        if (config == null) return;
        await SendJobCompletionNotificationAsync(db, ev.TenantId, job.Id, config.Id, config.CustomerId, config.PartitionId, ct);
    }

    private static async Task<string> ResolveMacAsync(MainDatabaseContext db, int configId, string? gwId, CancellationToken ct)
    {
        // A blank gateway id returns an empty string without querying, so callers get an empty key
        // rather than null.
        if (string.IsNullOrWhiteSpace(gwId)) return "";
        // Looks up the non-deleted Gateway device of this configuration with the given external id
        // and takes its ExternalKey.
        var mac = await db.LocksetIntegrationDevices
            .Where(d => d.IntegrationConfigId == configId && d.ExternalEntityId == gwId
                     && d.EntityType == "Gateway" && d.DeletedOn == null)
            .Select(d => d.ExternalKey)
            .FirstOrDefaultAsync(ct);
        // Normalizes the stored key by dropping colons and dashes and upper-casing, e.g.
        // "aa:bb-cc" becomes "AABBCC"; with no stored key the gateway id itself is upper-cased
        // instead.
        return string.IsNullOrWhiteSpace(mac)
            ? gwId.ToUpperInvariant()
            : mac.Replace(":", "").Replace("-", "").ToUpperInvariant();
    }

    /// <summary>
    /// Clears the override, resolves the current schedule mode and updates the TimeZone and Lock states.
    /// </summary>
    private async Task<List<CreateNotificationContext>> ProcessOverrideAuditAsync(
        Guid tenantId,
        LocksetIntegrationDoor door,
        DoorStatusEntity locksetStatus, 

        Func<CreateNotificationContext> notificationCreator, 
        CancellationToken ct)
    {

        var notifications = new List<CreateNotificationContext>();
        
        // Override is cleared before the schedule query, so it stays cleared even when no mode is
        // found.
        locksetStatus.UpdateState("Override", OverrideType.NoOverride);
        
        var modeRaw = await QueryCurrentDoorSchedule(tenantId, door, ct);
        // With no resolved schedule the list comes back empty and TimeZone and Lock keep their
        // previous values.
        if (!modeRaw.HasValue) return notifications;

        var mode = modeRaw.Value;
        locksetStatus.UpdateState("TimeZone", mode);

        // Only FreePassage leaves the door unlocked; every other mode locks it
        var lockState = mode == DoorTimeZoneMode.Unlock ? DoorLockState.Unlocked : DoorLockState.Locked;
        locksetStatus.UpdateState("Lock", lockState);

        // A single notification reports the schedule mode; the lock state change is not announced
        // separately here.
        notifications.Add(
            notificationCreator()
                .WithStateType("DOOR_TZ_STATE")
                .WithStateVal("SCHEDULE", mode));

        return notifications;
    }

    /// <summary>
    /// Unlike the async variant, it sets free passage and unlocked without consulting the schedule
    /// and returns two notifications, lock state first, then schedule.
    /// </summary>
    private async Task<List<CreateNotificationContext>> ProcessOverrideAudit(Guid tenantId,
        LocksetIntegrationDoor door,
        DoorStatusEntity locksetStatus,
        Func<CreateNotificationContext> notificationCreator)
    {
        var notifications = new List<CreateNotificationContext>();
        
        locksetStatus.UpdateState("Override", OverrideType.NoOverride);
        locksetStatus.UpdateState("TimeZone", DoorTimeZoneMode.Unlock);
        locksetStatus.UpdateState("Lock", DoorLockState.Unlocked);
        
        notifications.Add(
            notificationCreator()
                .WithStateType("DOOR_LOCK_STATE")
                .WithStateVal("UNLOCKED"));
        
        notifications.Add(
            notificationCreator()
                .WithStateType("DOOR_TZ_STATE")
                .WithStateVal("SCHEDULE", DoorTimeZoneMode.Unlock));

        return notifications;
    }

    private async Task<DoorTimeZoneMode?> QueryCurrentDoorSchedule(
        Guid tenantId, LocksetIntegrationDoor door, CancellationToken ct)
    {
        // A fresh scope supplies a tenant locator and database context owned by this call; both
        // are disposed when the method returns, after the resolver has finished with the context.
        using var scope = _scopeFactory.CreateScope();
        var tenantLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
        await using var db = await tenantLocator.LocateDatabase(tenantId);
        
        return await _scheduleResolver.ResolveCurrentScheduleAsync(db, door, ct);
    }

    private async Task SendJobCompletionNotificationAsync(
        MainDatabaseContext db, Guid tenantId, int jobId, int configId, int customerId, int partitionId, CancellationToken ct)
    {
        // A missing job ends the method: no status posts, no pending-configure cleanup and no next
        // job.
        var job = await db.LocksetIntegrationJobs.FirstOrDefaultAsync(j => j.Id == jobId, ct);
        if (job == null) return;

        // Gateway key for the status table; it is empty when the job has no gateway id.
        var gwMac = await ResolveMacAsync(db, configId, job.GatewayExternalId, ct);
        // Only the three needed columns are loaded; items are then grouped per lockset in memory.
        var relevantItems = await db.LocksetIntegrationJobItems
            .Where(i => i.LocksetJobId == jobId)
            .Select(i => new { i.LocksetExternalId, i.Status, i.ErrorDetail })
            .ToListAsync(ct);

        var lsIds = relevantItems.Select(i => i.LocksetExternalId).Distinct();
        foreach (var lsId in lsIds)
        {
            try
            {
                var locksetItems = relevantItems.Where(i => i.LocksetExternalId == lsId).ToList();
                // A failure outranks skips, so a lockset with one failed and two skipped items
                // reports the failure.
                var anyFailed = locksetItems.Any(i => i.Status == "Failed");
                var allSkip   = locksetItems.All(i => i.Status == "Skip");

                string message;
                if (anyFailed)
                {
                    // Uses the error text of the last failed item that has one, else a generic
                    // message.
                    var err = locksetItems.Where(i => i.Status == "Failed")
                                          .Select(i => i.ErrorDetail)
                                          .LastOrDefault(e => e != null) ?? "Update failed.";
                    message = err;
                }
                else if (allSkip)
                {
                    message = "No changes needed.";
                }
                else
                {
                    message = "Updated successfully ✓";
                }
                // The row key is the lockset id followed by a colon; the failed flag marks the row
                // as an error.
                await _reporter.TableUpdateStatus(tenantId, customerId, partitionId, $"{lsId}:", message, anyFailed, isComplete: true);
            }
            catch (Exception ex)
            {
                // Caught per lockset, so one failed post doesn't stop the other locksets or the
                // steps below.
                _logger.LogInformation(ex, "Per-lockset notification failed. LocksetId={Id}", lsId);
            }
        }

        // Gateway-level aggregate.
        var success = relevantItems.Count(i => i.Status == "Success");
        // Items in any other status count in none of the three totals.
        var skip    = relevantItems.Count(i => i.Status == "Skip");
        var failed  = relevantItems.Count(i => i.Status == "Failed");

        // Terse gateway status message:
        //   all-failed or mixed → "Completed — X updated, Y unchanged, Z failed."
        //   all-success          → "Completed — N lockset operation(s) processed successfully."
        var gwMessage = failed > 0
            ? $"Completed — {success} updated, {skip} unchanged, {failed} failed."
            : $"Completed — {success+skip} lockset operation(s) processed successfully.";

        // Worked example: 3 Success, 2 Skip and 0 Failed give "Completed — 5 lockset operation(s)
        // processed successfully."; one more Failed item gives "Completed — 3 updated, 2
        // unchanged, 1 failed." with the error flag set.
        try
        {
            await _reporter.TableUpdateStatus(tenantId, customerId, partitionId, gwMac, gwMessage, (failed > 0), isComplete: true);
        }
        catch (Exception ex)
        {
            // Logged, not rethrown, so cleanup and the next-job signal still run.
            _logger.LogInformation(ex, "Gateway notification failed. JobId={Id}", jobId);
        }

        _logger.LogInformation(
            "Job completion notified via MQTT handler. JobId={Id} Gateway={Gw} Success={S} Skip={Sk} Failed={F}",
            jobId, job.GatewayExternalId, success, skip, failed);

        // Only this job's pending configurations that have a ConfirmedAt time are deleted;
        // unconfirmed ones are kept.
        var unconfirmPending = await db.LocksetIntegrationPendingConfigures
            .Where(p => p.JobId == jobId && p.ConfirmedAt != null)
            .ToListAsync(ct);
        if (unconfirmPending.Any())
        {
            db.LocksetIntegrationPendingConfigures.RemoveRange(unconfirmPending);
            // Saved only when rows were found, which avoids a SaveChanges call with nothing to
            // write.
            await db.SaveChangesAsync(ct);
        }

        // The queue key falls back to the job's lockset id when no gateway id is set; with
        // neither, no next job is signalled.
        var gwKeySignal = job.GatewayExternalId ?? job.LocksetExternalId ?? "";
        if (!string.IsNullOrEmpty(gwKeySignal))
        {
            // Picks the Pending job with the earliest TriggeredAt whose gateway or lockset id
            // equals the key, so the earliest-triggered queued job goes next.
            var nextJobId = await db.LocksetIntegrationJobs
                .Where(j => j.Status == "Pending"
                         &&(j.GatewayExternalId == gwKeySignal || j.LocksetExternalId == gwKeySignal))
                .OrderBy(j => j.TriggeredAt)
                .Select(j => j.Id)
                .FirstOrDefaultAsync(ct);
            
            // FirstOrDefault yields 0 when no pending job matches, so 0 means there is nothing to
            // start.
            if (nextJobId != 0)
            {
                _logger.LogInformation(
                    "Signalling queued job for gateway. JobId={Id} Gateway={Gw}", nextJobId, gwKeySignal);
                // Only the tenant and job id go onto the channel.
                _jobChannel.Enqueue(tenantId, nextJobId);
            }
        }
    }
}
