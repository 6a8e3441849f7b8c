/*
 * Runs a hosted worker that reads job signals (tenant id and job id) from a channel and handles
 * them one at a time. For each signal it opens that tenant's database and presets transfer-window
 * timestamps in the status store. It then promotes the job from Pending to Running when its
 * gateway is free and sends one lockset group of items to the gateway. At startup, every enabled
 * tenant's Pending and Running jobs are signalled again. A parallel loop runs every 30 seconds and
 * expires unanswered waits for the tenants recorded in a shared concurrent set. Finishing a job
 * reports per-lockset and summary results, deletes unconfirmed pending-configure rows and signals
 * the oldest Pending job for the same gateway, so each gateway's jobs run in sequence.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers;
using ProtectorNet.Db;
using ProtectorNet.DateHelpers;
using ProtectorNet.Lockset.Abstract;
using ProtectorNet.Lockset.Abstract.Configuration;
using ProtectorNet.Lockset.Abstract.Models;
using ProtectorNet.Lockset.Abstract.Status;
using ProtectorNet.Lockset.IntegrationEngine.Abstractions.Repositories;
using ProtectorNet.Lockset.IntegrationEngine.Services;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.PanelChangeTracker;
using System.Collections.Concurrent;

namespace ProtectorNet.Lockset.IntegrationWorker.Hosting;


public sealed class LocksetJobWorkerHost2 : BackgroundService
{
    /// <summary>
    /// Delay between expiry sweeps, in milliseconds; at 30 000 each tracked tenant is swept at most
    /// about twice a minute.
    /// </summary>
    private const int ExpiryIntervalMs = 30_000;
    /// <summary>
    /// Number of Running jobs sharing a gateway key that blocks promotion; with 1, a single Running
    /// job on the same gateway or lockset key is enough to hold the lock.
    /// </summary>
    private const int MaxPerGateway = 1;
    /// <summary>
    /// Items whose RetryCount has reached this value are no longer picked for sending and are only
    /// closed as Failed by ForceCloseStalledJobAsync; with 3, retry counts 0, 1 and 2 are still
    /// sendable.
    /// </summary>
    private const int MaxRetry = 3;

    private readonly IServiceScopeFactory _scopeFactory;
    private readonly IRealtimeNotificationReporter _reporter;
    private readonly ILogger<LocksetJobWorkerHost2> _logger;
    private readonly ITimeProvider _timeProvider;
    private readonly LocksetJobChannel _channel;
    private readonly LocksetIntegrationStatusStore _store;
    private readonly IPanelChangeTracker _changeTracker;

    /// <summary>
    /// Used as a concurrent set (the byte value is ignored) of tenants the expiry loop must sweep.
    /// Startup recovery and every signal add to it, and ExpireWaitingItemsAsync removes a tenant
    /// once it has no Pending or Running job.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, byte> _tenantsWithActiveJobs = new();

    public LocksetJobWorkerHost2(
        IServiceScopeFactory scopeFactory,
        IRealtimeNotificationReporter reporter,
        ILogger<LocksetJobWorkerHost2> logger,
        ITimeProvider timeProvider,
        LocksetJobChannel channel,
        LocksetIntegrationStatusStore store,
        IPanelChangeTracker changeTracker)
    {
        _scopeFactory = scopeFactory;
        _reporter = reporter;
        _logger = logger;
        _timeProvider = timeProvider;
        _channel = channel;
        _store = store;
        _changeTracker = changeTracker;
    }

    protected override async Task ExecuteAsync(CancellationToken ct)
    {
        _logger.LogInformation("LocksetJobWorkerHost started.");

        // Unfinished jobs are written to the channel before reading starts, so work cut off by a
        // restart is picked up by the loop below.
        await EnqueueUnfinishedJobsAsync(ct);
        // The returned task is not awaited, so the expiry loop runs beside the read loop and ends
        // on its own when ct is cancelled.
        RunExpiryLoopAsync(ct);

        // Signals are handled strictly one after another in this loop; an exception from one
        // signal is logged and the next is read, and only cancellation of ct ends the loop.
        await foreach (var signal in _channel.Reader.ReadAllAsync(ct))
        {
            try { await ProcessSignalAsync(signal, ct); }
            catch (OperationCanceledException) when (ct.IsCancellationRequested) { break; }
            catch (Exception ex) { _logger.LogError(ex, "Signal error. TenantId={T} JobId={J}", signal.TenantId, signal.JobId); }
        }

        _logger.LogInformation("LocksetJobWorkerHost stopped.");
    }

    // ── Startup ───────────────────────────────────────────────────────────────

    private async Task EnqueueUnfinishedJobsAsync(CancellationToken ct)
    {
        // Running jobs are signalled too; PromoteJobAsync only loads Pending rows, so a Running
        // job skips promotion and goes straight to ProcessJobAsync.
        await ForEachTenantAsync(async (db, tenantId, token) =>
        {
            var ids = await db.LocksetIntegrationJobs
                .Where(j => j.Status == "Pending" || j.Status == "Running")
                .Select(j => j.Id)
                .ToListAsync(token);

            foreach (var id in ids)
                _channel.Enqueue(tenantId, id);

            if (ids.Count > 0)
            {
                // Only tenants that actually have unfinished work join the expiry set, so idle
                // tenants are never swept.
                _tenantsWithActiveJobs.TryAdd(tenantId, 0);
                _logger.LogInformation("Startup: re-enqueued {N} unfinished job(s). Tenant={T}", ids.Count, tenantId);
            }
        }, ct);
    }

    // ── Expiry background loop ────────────────────────────────────────────────
    // Only queries tenants that have had jobs since startup.
    // Empty tenants are removed after their sweep completes.

    private async Task RunExpiryLoopAsync(CancellationToken ct)
    {
        while (!ct.IsCancellationRequested)
        {
            try
            {
                // The delay comes first, so the first sweep happens 30 seconds after start, and
                // cancellation during the wait is caught below as a clean exit.
                await Task.Delay(ExpiryIntervalMs, ct);

                if (_tenantsWithActiveJobs.IsEmpty)
                    continue;

                // One scope serves the whole sweep, while each tenant gets its own database
                // context that is disposed after its sweep.
                using var scope = _scopeFactory.CreateScope();
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                // The keys are copied to a list so the sweep works on a fixed snapshot while
                // signals add tenants or ExpireWaitingItemsAsync removes them.
                foreach (var tenantId in _tenantsWithActiveJobs.Keys.ToList())
                {
                    if (ct.IsCancellationRequested) break;
                    // A failure for one tenant is logged and the sweep goes on with the others.
                    try
                    {
                        using var db = await dbLocator.LocateDatabase(tenantId);
                        await ExpireWaitingItemsAsync(db, tenantId, ct);
                    }
                    catch (Exception ex) { _logger.LogError(ex, "Expiry error. TenantId={T}", tenantId); }
                }
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested) { break; }
            catch (Exception ex) { _logger.LogError(ex, "Expiry loop error."); }
        }
    }

    // PromoteJobAsync
    // ── Job promotion (Pending → Running) ────────────────────────────────────
    private async Task PromoteJobAsync(
        MainDatabaseContext db, Guid tenantId, int jobId,
        ILocksetHashProviderResolver hashResolver, DateTime now, CancellationToken ct)
    {
        // Only Pending rows are loaded, so for a job that is already Running, finished or gone
        // this method does nothing and repeated signals cause no second promotion.
        var job = await db.LocksetIntegrationJobs
            .Where(j => j.Id == jobId && j.Status == "Pending")
            .FirstOrDefaultAsync(ct);
        if (job is null) return;

        // Gateway lock check — block if this gateway already has a Running job
        string gwKey = job.GatewayExternalId ?? job.LocksetExternalId ?? "";
        // The key falls back to the lockset id, and a Running job blocks when either of its two
        // columns equals it; a job with only LocksetExternalId "L1" is blocked by a Running job
        // whose GatewayExternalId or LocksetExternalId is "L1".
        var blocking = await db.LocksetIntegrationJobs
              .Where(j => j.Status == "Running" &&
                          (j.GatewayExternalId == gwKey || j.LocksetExternalId == gwKey))
              .ToListAsync(ct);

        if (blocking.Count >= MaxPerGateway)
        {
            // A Running job would normally block. Before honouring that lock, verify the
            // blocking job is genuinely live — otherwise (cancelled / abandoned worker)
            // this Pending job would sit forever and its Save request would hang.
            bool cleared = await TryClearBlockingJobsAsync(db, tenantId, blocking, now, ct);
            if (!cleared)
                return; // genuine work already in flight — schedule PromoteJob when it finishes
            // else: the blocker was stale and has been closed — fall through and promote ourselves.
        }

        // When the repository reports no promotion, the item creation and logging below are
        // skipped and the job is left as it is.
        var promoted = await LocksetJobRepository.TryPromoteJobToRunningAsync(db, job.Id, now, ct);
        if (!promoted) return;

        // Element-path empty-job guard
        if (job.LocksetExternalId is not null && job.GatewayExternalId is null)
        {
            // A job that names a lockset but no gateway gets its items here, after promotion, when
            // it has none yet; they are built from the live Lockset device row of the same
            // integration config.
            bool hasItems = await db.LocksetIntegrationJobItems
                .AnyAsync(i => i.LocksetJobId == job.Id, ct);

            if (!hasItems)
            {
                var lockset = await db.LocksetIntegrationDevices
                    .Where(d => d.IntegrationConfigId == job.IntegrationConfigId &&
                                 d.ExternalEntityId == job.LocksetExternalId &&
                                 d.EntityType == "Lockset" && d.DeletedOn == null)
                    .FirstOrDefaultAsync(ct);

                // If the lockset device row is missing or deleted, no items are created;
                // ProcessJobAsync then finds nothing to send and nothing in flight and finalizes
                // the job.
                if (lockset is not null)
                {
                    string? integrationKey = await db.LocksetIntegrationConfigs
                        .Where(c => c.Id == job.IntegrationConfigId)
                        .Select(c => c.IntegrationKey)
                        .FirstOrDefaultAsync(ct);

                    // A missing integration key is looked up as an empty string; the factory
                    // receives whatever TryResolve returns.
                    var hashProvider = hashResolver.TryResolve(integrationKey ?? "");
                    var count = await LocksetJobItemFactory.CreateItemsAsync(
                        db, job.Id, lockset, now, ct, hashProvider, tenantId);
                    // The new items are saved before the count check, so later queries in
                    // FinalizeJobAsync and ProcessJobAsync run against stored rows.
                    await db.SaveChangesAsync(ct);

                    // Zero created items leaves nothing to send, so the job is finalized at once;
                    // when it closes, its results are reported and the next job is signalled.
                    if (count == 0)
                    {
                        if (await LocksetJobRepository.FinalizeJobAsync(db, job.Id, now, ct))
                            await FinalizeAndNotifyAsync(db, tenantId, job.Id, now, ct);
                        _logger.LogInformation("Job promoted — nothing to do, closed. JobId={Id}", job.Id);
                        return;
                    }
                }
            }
        }

        _logger.LogInformation("Job promoted to Running. JobId={Id} Gateway={Gw}", job.Id, job.GatewayExternalId ?? job.LocksetExternalId);
    }

    // ── Blocking job cleanup (stale-lock recovery) ────────────────────────────
    // A Running job that cannot make progress is a stale lock, not real work.
    // Possible states and what we do:
    //   1. Items are in-flight (Running / WaitingCompletionResult) → the gateway work
    //      is genuine, leave the lock alone.
    //   2. No in-flight items and there are actionable Pending items → the worker was
    //      abandoned mid-job; resume it by re-enqueueing the job.
    //   3. No actionable items and only retry-exhausted Pending items → finalize those
    //      as Failed so the job can close.
    // Returns true only when every blocker has been closed, so the caller may promote
    // the waiting job. Returns false when real gateway work is still in flight or a
    // blocker was resumed.
    private async Task<bool> TryClearBlockingJobsAsync(
        MainDatabaseContext db, Guid tenantId,
        List<LocksetIntegrationJob> blocking, DateTime now, CancellationToken ct)
    {
        // Starts true and any blocker that stays open turns it false, so one live blocker keeps
        // the waiting job Pending.
        bool cleared = true;

        foreach (var b in blocking)
        {
            bool inFlight = await db.LocksetIntegrationJobItems
                 .AnyAsync(i => i.LocksetJobId == b.Id &&
                                (i.Status == "Running" || i.Status == "WaitingCompletionResult"), ct);

            if (inFlight)
            {
                cleared = false;     // genuine gateway work — real lock, leave it alone
                continue;
            }
            bool hasActionable = await db.LocksetIntegrationJobItems
                 .AnyAsync(i => i.LocksetJobId == b.Id &&
                                i.Status == "Pending" && i.RetryCount < MaxRetry, ct);
            if (hasActionable)
            {
                _logger.LogWarning(
                    "Resuming abandoned job — no items in flight. JobId={Id}", b.Id);
                // The resumed job goes back through ProcessJobAsync; a Pending job on this gateway
                // is signalled later by EnqueueNextPendingJobAsync when the resumed job finishes
                // through FinalizeAndNotifyAsync.
                _channel.Enqueue(tenantId, b.Id);
                cleared = false;     // resumed, will finalize when its items complete
                continue;
            }
            // This point is reached only when no item is in flight and every remaining Pending
            // item has a RetryCount at or above MaxRetry.
            if (await ForceCloseStalledJobAsync(db, b.Id, now, ct))
            {
                _logger.LogWarning("Closed stalled job to unblock gateway. JobId={Id}", b.Id);
                // A closed blocker is reported like a normal completion. Its chaining step signals
                // the oldest Pending job on the gateway, which may be the very job being promoted,
                // so that job can get an extra signal.
                await FinalizeAndNotifyAsync(db, tenantId, b.Id, now, ct);
            }
            else
            {
                // FinalizeJobAsync did not close the job, so it still counts as a blocker.
                cleared = false;
            }
        }
        // True only when all blockers have been closed.
        return cleared;
    }

    // Closes a Running job whose items can no longer do useful work:
    //   - Pending items that have exhausted all retries → Failed
    // Then finalizes the job. Returns true only when the job actually reached Done/Failed.
    private async Task<bool> ForceCloseStalledJobAsync(
        MainDatabaseContext db, int jobId, DateTime now, CancellationToken ct)
    {
        // Only Pending items at or past MaxRetry are changed; items in any other state are left as
        // they are.
        var exhausted = await db.LocksetIntegrationJobItems
            .Where(i => i.LocksetJobId == jobId &&
                        i.Status == "Pending" && i.RetryCount >= MaxRetry)
            .ToListAsync(ct);

        foreach (var i in exhausted)
        {
            i.Status = "Failed";
            i.ErrorDetail = "Retry limit exceeded — item abandoned.";
            i.ProcessedAt = now;
        }
        // The Failed statuses are saved before FinalizeJobAsync is called; when nothing changed,
        // no save is made.
        if (exhausted.Count > 0)
            await db.SaveChangesAsync(ct);

        // Returns true only when FinalizeJobAsync reports the job finalized.
        return await LocksetJobRepository.FinalizeJobAsync(db, jobId, now, ct);
    }

    // ── Sequential gateway queue — chain next job ─────────────────────────────

    private async Task EnqueueNextPendingJobAsync(
        MainDatabaseContext db, Guid tenantId,
        LocksetIntegrationJob finished, CancellationToken ct)
    {
        // Uses the same key rule as PromoteJobAsync, so the job picked here is one that the
        // finished job was blocking.
        string gwKey = finished.GatewayExternalId ?? finished.LocksetExternalId ?? "";
        // A job with neither a gateway id nor a lockset id has no gateway queue to chain.
        if (string.IsNullOrEmpty(gwKey)) return;

        // Earliest TriggeredAt first keeps first-come order per gateway; only one job is
        // signalled, and it chains the next one when it finishes.
        var nextId = await db.LocksetIntegrationJobs
            .Where(j => j.Status == "Pending" &&
                        (j.GatewayExternalId == gwKey || j.LocksetExternalId == gwKey))
            .OrderBy(j => j.TriggeredAt)
            .Select(j => j.Id)
            .FirstOrDefaultAsync(ct);

        // FirstOrDefaultAsync gives 0 for an int id when no row matches, so 0 means no queued job.
        if (nextId == 0) return;

        _logger.LogInformation("Signalling queued job for gateway. JobId={Id} Gateway={Gw}", nextId, gwKey);
        _channel.Enqueue(tenantId, nextId);
    }

    // ── Expiry ─────────────────────────────────────────────────────────────────

    private async Task ExpireWaitingItemsAsync(MainDatabaseContext db, Guid tenantId, CancellationToken ct)
    {
        // Uses the injected time provider, the same clock that stamps work in ProcessSignalAsync.
        var now = _timeProvider.Now();
        // Per-job handling only runs when the repository reports that it expired something in this
        // tenant.
        if (await LocksetJobRepository.ExpireWaitingItemsAsync(db, now, ct))
        {
            foreach (var jobId in
                     await LocksetJobRepository.GetRecentlyExpiredJobIdsAsync(db, now, ct))
            {
                // A job that can be finalized is reported as closed; one that cannot is signalled
                // again so ProcessJobAsync sends its remaining items or closes it later.
                if (await LocksetJobRepository.FinalizeJobAsync(db, jobId, now, ct))
                {
                    _logger.LogWarning("Job closed — MQTT timeout. JobId={Id}", jobId);
                    await FinalizeAndNotifyAsync(db, tenantId, jobId, now, ct);
                }
                else
                {
                    _channel.Enqueue(tenantId, jobId);
                }
            }
        }

        // This is checked on every sweep, whether or not anything expired, so a tenant leaves the
        // set once all its jobs are done; a later signal adds it back through ProcessSignalAsync.
        bool stillActive = await db.LocksetIntegrationJobs
            .AnyAsync(j => j.Status == "Pending" || j.Status == "Running", ct);
        if (!stillActive && _tenantsWithActiveJobs.TryRemove(tenantId, out _))
            _logger.LogDebug("No active jobs — tenant removed from expiry sweep. TenantId={T}", tenantId);
    }

    // ── Job completion ─────────────────────────────────────────────────────────

    private async Task FinalizeAndNotifyAsync(
        MainDatabaseContext db, Guid tenantId, int jobId, DateTime now, CancellationToken ct)
    {
        // Inner join with the config row: when the job or its config is missing, nothing is
        // reported, deleted or chained.
        var row = await db.LocksetIntegrationJobs
            .Where(j => j.Id == jobId)
            .Join(db.LocksetIntegrationConfigs,
                  j => j.IntegrationConfigId, c => c.Id,
                  (j, c) => new { Job = j, Config = c })
            .FirstOrDefaultAsync(ct);
        if (row is null) return;

        // Summary messages are keyed by the gateway MAC, or by an empty string when the job has no
        // gateway; per-lockset messages use "{lockset}:", the same key ProcessJobAsync uses.
        string mac = await ResolveMacAsync(db, row.Config.Id, row.Job.GatewayExternalId, ct);

        var jobItems = await db.LocksetIntegrationJobItems
            .Where(i => i.LocksetJobId == jobId)
            .Select(i => new { i.LocksetExternalId, i.Status, i.ErrorDetail })
            .ToListAsync(ct);

        // Every lockset in the job gets a final row message built from all of its items, including
        // locksets already reported by ProcessJobAsync.
        foreach (var lsId in jobItems.Select(i => i.LocksetExternalId).Distinct())
        {
            var lines = jobItems
                .Where(i => i.LocksetExternalId == lsId)
                .Select(i => (i.Status, i.ErrorDetail))
                .ToList();

            var (msg, isError) = BuildLocksetMessage(lines);
            await NotifyAsync(tenantId, row.Config.CustomerId, row.Config.PartitionId, $"{lsId}:", msg, isError, true);
        }

        int success = jobItems.Count(i => i.Status == "Success");
        int skipped = jobItems.Count(i => i.Status == "Skip");
        int failed = jobItems.Count(i => i.Status == "Failed");
        // With 4 Success, 2 Skip and 0 Failed this gives "Completed — 6 lockset operation(s)
        // processed successfully."; with 1 Failed as well it gives "Completed — 4 updated, 2
        // unchanged, 1 failed." and the error flag is set.
        var summary = failed > 0
            ? $"Completed — {success} updated, {skipped} unchanged, {failed} failed."
            : $"Completed — {success + skipped} lockset operation(s) processed successfully.";

       await NotifyAsync(tenantId, row.Config.CustomerId, row.Config.PartitionId, mac, summary, failed > 0, true);

        // Mark partition dirty when any item failed
        if (failed > 0)
        {
            // Looked up by the config's partition id; if that row is gone, the change tracker is
            // not called.
            var partition = await db.Partitions
                .FirstOrDefaultAsync(p => p.Id == row.Config.PartitionId, ct);
            if (partition is not null)
                await _changeTracker.MarkAsChanged(tenantId, partition);
        }

        _logger.LogInformation("FinalizeAndNotify complete. JobId={Id} Gateway={Gw} Success={S} Skip={Sk} Failed={F}",
            jobId, row.Job.GatewayExternalId, success, skipped, failed);

        // Wake up the blocking Save call
        var pending = await db.LocksetIntegrationPendingConfigures
            .Where(p => p.JobId == jobId && p.ConfirmedAt == null)
            .ToListAsync(ct);
        // Only rows without ConfirmedAt are deleted; confirmed rows are kept, and no save is made
        // when there are none.
        if (pending.Any())
        {
            db.LocksetIntegrationPendingConfigures.RemoveRange(pending);
            await db.SaveChangesAsync(ct);
        }

        // Chaining comes last, after results are sent and the pending rows removed, so the next
        // job on this gateway is signalled only once this one is fully closed.
        await EnqueueNextPendingJobAsync(db, tenantId, row.Job, ct);
    }

    // ── Presets TransferringUntil right before Pending → Running promotion ──
    // Sets TransferringUntil = now + 10 min BEFORE the apply loop runs so that
    // any GetStatus snapshot the UI pulls during item 1's apply (or the 15 s
    // gap before item 2) already carries the correct TransferringUntil value.
    // Without this, UpdateLockStatusFromResponse stores TransferringUntil = null
    // at connect and the UI timer flickers off immediately after mode/inout changes.
    private async Task PresetTransferringUntilAsync(
        MainDatabaseContext db, Guid tenantId, int jobId, CancellationToken ct)
    {
        // Only runs for jobs still Pending, so a signal for a Running job leaves the store
        // untouched here; ProcessJobAsync sets the window again for each claimed item.
        var row = await db.LocksetIntegrationJobs
            .Where(j => j.Id == jobId && j.Status == "Pending")
            .Select(j => new { j.LocksetExternalId, j.GatewayExternalId, j.IntegrationConfigId })
            .FirstOrDefaultAsync(ct);
        if (row is null) return;

        var integrationKey = await db.LocksetIntegrationConfigs
            .Where(c => c.Id == row.IntegrationConfigId)
            .Select(c => c.IntegrationKey)
            .FirstOrDefaultAsync(ct);
        // Without an integration key no store key can be built, so nothing is preset.
        if (integrationKey is null) return;

        var ik = IntegrationKey.From(integrationKey);
        var expiry = DateTime.UtcNow.AddMinutes(10);

        // A lockset-only job updates one lock, found through its door's parent device id; a
        // gateway job extends every lock already stored under that gateway.
        if (row.LocksetExternalId is not null && row.GatewayExternalId is null)
        {
            var doorExtId = await db.LocksetIntegrationDoors
                .Where(d => d.ExternalDeviceId == row.LocksetExternalId && d.DeletedOn == null)
                .Select(d => d.ParentExternalDeviceId)
                .FirstOrDefaultAsync(ct);
            // Without a live door row for the lockset, the store is left unchanged.
            if (doorExtId is not null)
            {
                var existing = _store.GetLock(tenantId, ik, doorExtId, row.LocksetExternalId);
                // An existing record is updated with a with-copy that keeps its other lock state;
                // when there is none, a new record is created that holds only the window.
                if (existing is not null) _store.UpsertLock(existing with { TransferringUntil = expiry });
                else _store.UpsertLock(new(tenantId, ik, doorExtId, row.LocksetExternalId,
                                           DateTimeOffset.UtcNow, false, null,
                                           TransferringUntil: expiry));
            }
        }
        else if (row.GatewayExternalId is not null)
        {
            // On this path only locks already stored for the gateway are extended; none are
            // created.
            foreach (var existing in _store.GetLocks(tenantId, ik, row.GatewayExternalId))
                _store.UpsertLock(existing with { TransferringUntil = expiry });
        }
    }

    // ── Job processing ─────────────────────────────────────────────────────────

    private async Task ProcessJobAsync(
        MainDatabaseContext db, Guid tenantId,
        LocksetIntegrationJob job,
        LocksetIntegrationConfig config,
        ILocksetConfigApplyPortResolver resolver,
        DateTime now, CancellationToken ct)
    {
        // An in-flight item means an earlier send is still waiting on the gateway, so nothing new
        // is sent until it is resolved.
        bool inFlight = await db.LocksetIntegrationJobItems
            .AnyAsync(i => i.LocksetJobId == job.Id &&
                           (i.Status == "Running" || i.Status == "WaitingCompletionResult"), ct);

        // Sendable items are Pending ones with retries left, oldest first; exhausted items are
        // ignored here.
        var items = await db.LocksetIntegrationJobItems
            .Where(i => i.LocksetJobId == job.Id && i.Status == "Pending" && i.RetryCount < MaxRetry)
            .OrderBy(i => i.CreatedAt)
            .ToListAsync(ct);

        // With nothing sendable and nothing in flight the job can only be closed; when
        // FinalizeJobAsync returns false, the method returns without notifying.
        if (items.Count == 0 && !inFlight)
        {
            // Nothing left to send and nothing in flight — close the job
            if (await LocksetJobRepository.FinalizeJobAsync(db, job.Id, now, ct))
            {
                _logger.LogInformation("Job completed. JobId={Id}", job.Id);
                await FinalizeAndNotifyAsync(db, tenantId, job.Id, now, ct);
            }
            return;
        }

        // Another item of this job is still in flight
        if (inFlight) return;

        ILocksetConfigApplyPort port;
        // On a resolution failure the error is logged and the job and its items are left as they
        // are.
        try { port = resolver.Resolve(config.IntegrationKey); }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Port resolution failed. JobId={Id}", job.Id);
            return;
        }

        // Picks the lockset whose earliest item has the lowest id, so locksets are handled in
        // creation order, one group per call; items 7 (L2), 5 (L1) and 9 (L2) give L1 first.
        var firstLsId = items.GroupBy(i => i.LocksetExternalId)
                             .OrderBy(g => g.Min(i => i.Id))
                             .First().Key!;

        var groupItems = items.Where(i => i.LocksetExternalId == firstLsId)
                              .OrderBy(i => i.Id)
                              .ToList();

        string mac = await ResolveMacAsync(db, job.IntegrationConfigId, job.GatewayExternalId, ct);
        string lsName = await ResolveLocksetNameAsync(db, firstLsId, ct);
        string lockKey = $"{firstLsId}:";   // must match UI panel lockId: "{reader.ExternalId}:"

        // The plan carries the tenant, config id, integration key, gateway id and config JSON; for
        // each item only OperationItemId and LocksetExternalId are replaced through a with-copy.
        var request = new ConfigApplyPlan(
            tenantId, 0, job.IntegrationConfigId, IntegrationKey.From(config.IntegrationKey),
            job.GatewayExternalId ?? "", "", 0, 0, "", config.ConfigJson);

        // Set once any item is claimed; it decides below whether an unfinished job is signalled
        // again.
        bool progressMade = false;

        for (int idx = 0; idx < groupItems.Count; idx++)
        {
            var item = groupItems[idx];
            if (ct.IsCancellationRequested) return;

            // An item that another pass has already claimed is skipped rather than sent twice.
            if (!await LocksetJobRepository.TryClaimItemAsync(db, item.Id, now, ct))
            {
                _logger.LogDebug("Item already claimed. ItemId={Id}", item.Id);
                continue;
            }

            progressMade = true;

            // Capture baseline for UI display without writing to MQTT topics.
            // Baseline is only injected into GetStatus() calls via FallbackStore —
            // it is never sent to the gateway and never published to any MQTT topic.
            var baseline = _store.GetLock(tenantId, IntegrationKey.From(config.IntegrationKey), job.GatewayExternalId ?? "", firstLsId);
            // Each claimed item pushes the window to ten minutes from now, so a group of several
            // items keeps its transfer state until the last one is sent.
            var expiry = DateTime.UtcNow.AddMinutes(10);
            if (baseline is not null)
                _store.UpsertLock(baseline with { TransferringUntil = expiry });
            else
                _store.UpsertLock(new(tenantId, IntegrationKey.From(config.IntegrationKey), job.GatewayExternalId ?? "", firstLsId,
                                      DateTimeOffset.UtcNow, false, null,
                                      TransferringUntil: expiry));

            // The apply call may settle the item or leave it waiting, which is why the row is read
            // again from the database below.
            await port.ApplyAsync(request with { OperationItemId = item.Id, LocksetExternalId = firstLsId }, ct);

            // Re-read status inside guard: ProcessResponseAsync or MQTT/MarkSkipped
            // may have advanced the item before ApplyAsync returned.
            string? itemStatus = await db.LocksetIntegrationJobItems
                .Where(x => x.Id == item.Id).Select(x => x.Status).FirstOrDefaultAsync(ct);

            // A waiting item ends this call and leaves later items Pending until a later signal
            // reaches the job; the in-flight check at the top keeps at most one waiting item per
            // job.
            if (itemStatus == "WaitingCompletionResult")
            {
                await NotifyAsync(tenantId, config.CustomerId, config.PartitionId,
                                     lockKey, "Waiting for gateway confirmation...", false, false);
                return;
            }
            // A failed item stops the rest of this lockset's group for this pass; its remaining
            // items stay Pending.
            if (itemStatus == "Failed")
            {
                _logger.LogWarning("Item failed — stopping lockset. JobId={J} Lockset={L} ItemId={I}",
                                   job.Id, firstLsId, item.Id);
                break;
            }
            // Progress goes to the gateway row as "[n/total] name — record type ✓", for example
            // "[2/3] Front — X ✓" for the second of three items; any other status just moves on to
            // the next item.
            if (itemStatus == "Success")
            {
                await NotifyAsync(tenantId, config.CustomerId, config.PartitionId,
                                     mac, $"[{idx + 1}/{groupItems.Count}] {lsName} — {item.RecordType} ✓", false, false);
            }
        }

        // When this lockset has nothing left to do, report its outcome on its row
        bool locksetActive = await db.LocksetIntegrationJobItems.AsNoTracking()
            .AnyAsync(i => i.LocksetJobId == job.Id && i.LocksetExternalId == firstLsId &&
                           (i.Status == "Pending" || i.Status == "Running" || i.Status == "WaitingCompletionResult"), ct);

        // The final row message for a lockset is sent only when none of its items is Pending,
        // Running or waiting.
        if (!locksetActive)
        {
            var lines = await db.LocksetIntegrationJobItems.AsNoTracking()
                .Where(i => i.LocksetJobId == job.Id && i.LocksetExternalId == firstLsId)
                .Select(i => new { i.Status, i.ErrorDetail })
                .ToListAsync(ct);

            var (msg, isError) = BuildLocksetMessage(lines.Select(i => (i.Status, i.ErrorDetail)).ToList());
            await NotifyAsync(tenantId, config.CustomerId, config.PartitionId, lockKey, msg, isError, true);
        }

        // While any item of the job is waiting, the job is neither finalized nor signalled again
        // here.
        var stillWaiting = await db.LocksetIntegrationJobItems
            .AnyAsync(i => i.LocksetJobId == job.Id && i.Status == "WaitingCompletionResult", ct);

        if (!stillWaiting)
        {
            // Check if done (same signal as FinalizeAndNotify)
            var done = await LocksetJobRepository.FinalizeJobAsync(db, job.Id, now, ct);
            if (done)
            {
                _logger.LogInformation("Job completed. JobId={Id}", job.Id);
                await FinalizeAndNotifyAsync(db, tenantId, job.Id, now, ct);
            }
            else if (progressMade)
            {
                // Remaining Pending items in this job are for other locksets — re-signal
                _logger.LogDebug("Work remaining for other locksets — re-signalling. JobId={Id}", job.Id);
                // The job is signalled again only after this pass claimed something, so a pass
                // that claimed nothing does not re-queue itself.
                _channel.Enqueue(tenantId, job.Id);
            }
        }
    }

    // ── Signal processing ──────────────────────────────────────────────────────

    private async Task ProcessSignalAsync(JobSignal signal, CancellationToken ct)
    {
        // Register tenant on first job
        _tenantsWithActiveJobs.TryAdd(signal.TenantId, 0);

        // Each signal gets its own scope and tenant database context, both disposed when the
        // signal is done, so tracked entities never carry over between signals.
        await using var scope = _scopeFactory.CreateAsyncScope();

        var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

        await using var db = await dbLocator.LocateDatabase(signal.TenantId);

        var resolver = scope.ServiceProvider.GetRequiredService<ILocksetConfigApplyPortResolver>();
        var hashResolver = scope.ServiceProvider.GetRequiredService<ILocksetHashProviderResolver>();
        // One timestamp is shared by promotion, claiming and finalizing within this signal.
        var now = _timeProvider.Now();

        // Presets TransferringUntil = now + 10 min before the apply loop so every
        // GetStatus snapshot the UI pulls during item 1's apply already shows the
        // correct TransferringUntil. Item 2 then hits the 15 s gap with the same
        // fresh value instead of null, which kept the UI timer flickering off.
        await PresetTransferringUntilAsync(db, signal.TenantId, signal.JobId, ct);

        // Promotion may do nothing (job already Running, gateway busy or job gone); only the
        // Running check below decides whether items are sent.
        await PromoteJobAsync(db, signal.TenantId, signal.JobId, hashResolver, now, ct);

        var row = await db.LocksetIntegrationJobs
            .Where(j => j.Id == signal.JobId && j.Status == "Running")
            .Join(db.LocksetIntegrationConfigs,
                  j => j.IntegrationConfigId, c => c.Id,
                  (j, c) => new { Job = j, Config = c })
            .FirstOrDefaultAsync(ct);

        if (row is not null)
            await ProcessJobAsync(db, signal.TenantId, row.Job, row.Config, resolver, now, ct);
    }

    // ── Private helpers ────────────────────────────────────────────────────────

    private async Task ForEachTenantAsync(
        Func<MainDatabaseContext, Guid, CancellationToken, Task> action, CancellationToken ct)
    {
        using var scope = _scopeFactory.CreateScope();
        var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
        var tenantMgr = scope.ServiceProvider.GetRequiredService<IMultiTenantConfigurationManager>();

        // Tenants are visited one at a time; an error is logged per tenant and the rest still run,
        // so one unreachable database does not stop startup recovery.
        foreach (var tenant in tenantMgr.GetEnabledTenants())
        {
            if (ct.IsCancellationRequested) break;
            try
            {
                using var db = await dbLocator.LocateDatabase(tenant.Id);
                await action(db, tenant.Id, ct);
            }
            catch (Exception ex) { _logger.LogError(ex, "Tenant error. TenantId={T}", tenant.Id); }
        }
    }

    /// <summary>
    /// Failed outranks everything and returns the last non-null error among failed items, or
    /// "Update failed." when none has one. All Skip, including an empty list, gives "No changes
    /// needed.", and any other mix gives success. For example, [Success, Failed "E1", Failed "E2"]
    /// gives "E2" with the error flag set.
    /// </summary>
    static (string message, bool isError) BuildLocksetMessage(
        IReadOnlyList<(string status, string? error)> items)
    {
        if (items.Any(i => i.status == "Failed"))
        {
            var err = items.Where(i => i.status == "Failed").Select(i => i.error).LastOrDefault(e => e != null);
            return (err ?? "Update failed.", true);
        }
        if (items.All(i => i.status == "Skip"))
            return ("No changes needed.", false);
        return ("Updated successfully ✓", false);
    }

    private static async Task<string> ResolveMacAsync(
        MainDatabaseContext db, int configId, string? gwId, CancellationToken ct)
    {
        // A job without a gateway id gets an empty key, so lockset-only jobs report summaries
        // under an empty device id.
        if (string.IsNullOrWhiteSpace(gwId)) return "";
        var mac = await db.LocksetIntegrationDevices
            .Where(d => d.IntegrationConfigId == configId &&
                        d.ExternalEntityId == gwId &&
                        d.EntityType == "Gateway" && d.DeletedOn == null)
            .Select(d => d.ExternalKey).FirstOrDefaultAsync(ct);
        // Separators are removed and the text is upper-cased, so "aa:bb-cc" becomes "AABBCC";
        // without a stored key, the gateway id itself is used, upper-cased.
        return string.IsNullOrWhiteSpace(mac)
            ? gwId.ToUpperInvariant()
            : mac.Replace(":", "").Replace("-", "").ToUpperInvariant();
    }

    private static async Task<string> ResolveLocksetNameAsync(
        MainDatabaseContext db, string lsId, CancellationToken ct)
    {
        // Looks up by external id across all configs and takes the first live match; a null
        // display name falls back to the id, and no match returns lsId unchanged.
        return await db.LocksetIntegrationDevices
            .Where(d => d.ExternalEntityId == lsId && d.DeletedOn == null)
            .Select(d => d.DisplayName ?? d.ExternalEntityId)
            .FirstOrDefaultAsync(ct) ?? lsId;
    }

    private async Task NotifyAsync(Guid tenantId, int customerId, int partitionId,
        string deviceId, string message, bool isError, bool isComplete)
    {
        // Reporting failures are logged as warnings and not rethrown, so a notification error
        // never stops job processing or finalization.
        try { await _reporter.TableUpdateStatus(tenantId, customerId, partitionId, deviceId, message, isError, isComplete); }
        catch (Exception ex) { _logger.LogWarning(ex, "Notification failed. DeviceId={Id}", deviceId); }
    }
}
