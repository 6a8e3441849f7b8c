/*
 * Static helpers over the main database context move a gateway job from Pending to Running and
 * then to Done or Failed. Each item moves from Pending to Running, then to
 * WaitingCompletionResult, then to Success, and the expiry passes turn stuck Running items or
 * unconfirmed waiting items into Failed. FinalizeJobAsync closes a job only once none of its items
 * is still open. The promote, claim and finalize steps read and write inside a RepeatableRead
 * transaction, so when two workers race for one row the loser's write fails and it reports false.
 * Snapshot upsert and delete only stage changes in the context, so they are written by the
 * caller's next SaveChangesAsync. ItemExpireMinutes is static state shared by both expiry passes.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using ProtectorNet.Db;

namespace ProtectorNet.Lockset.IntegrationEngine.Abstractions.Repositories;

public static class LocksetJobRepository
{
    public static int StatusCheckTimeoutMinutes { get; set; } = 2;
    /// <summary>
    /// Age in minutes after which a Running item, or a waiting item with no open pending configure,
    /// counts as expired. As a static settable property, a change affects every later call in the
    /// process. With the default 8 and now at 10:00, the cutoff is 9:52.
    /// </summary>
    public static int ItemExpireMinutes { get; set; } = 8;

    // ---------------------------------------------------------------------------
    // SupersedeOldJobsAsync — mark old completed jobs as Superseded
    // so the unique index allows a new Pending job to be created.
    // ---------------------------------------------------------------------------
    public static async Task SupersedeOldJobsAsync(
        MainDatabaseContext db, int integrationConfigId, string gatewayExternalId,
        DateTime now, CancellationToken ct)
    {
        // Loads every Done or Failed job for this config and gateway; Pending, Running and already
        // Superseded jobs are left alone.
        List<LocksetIntegrationJob> old = await db.LocksetIntegrationJobs
            .Where(j => j.IntegrationConfigId == integrationConfigId
                     && j.GatewayExternalId == gatewayExternalId
                     && (j.Status == "Done" || j.Status == "Failed"))
            .ToListAsync(ct);

        foreach (LocksetIntegrationJob j in old)
        {
            j.Status     = "Superseded";
            // FinishedAt is overwritten with the supersede time, so the job's earlier finish time
            // is not kept.
            j.FinishedAt = now;
        }

        // Skips the save when nothing matched; when it does save, SaveChangesAsync also writes any
        // other changes already tracked in this context.
        if (old.Any())
            await db.SaveChangesAsync(ct);
    }

    // ---------------------------------------------------------------------------
    // HasRunningJobAsync — check per config+gateway, prevents concurrent runs
    // ---------------------------------------------------------------------------
    public static async Task<bool> HasRunningJobAsync(
        MainDatabaseContext db,
        int integrationConfigId,
        string gatewayExternalId,
        CancellationToken ct)
    {
        // Only the Running status counts, so a Pending job for the same pair does not block. This
        // is a plain read with no lock; the atomic step is TryPromoteJobToRunningAsync.
        return await db.LocksetIntegrationJobs
            .AnyAsync(j => j.IntegrationConfigId == integrationConfigId
                        && j.GatewayExternalId == gatewayExternalId
                        && j.Status == "Running", ct);
    }

    // ---------------------------------------------------------------------------
    // TryPromoteJobToRunningAsync — atomic Pending→Running for job header.
    // Returns true if this worker won the lock, false if another replica got it first.
    // ---------------------------------------------------------------------------
    public static async Task<bool> TryPromoteJobToRunningAsync(
        MainDatabaseContext db,
        int jobId,
        DateTime now,
        CancellationToken ct)
    {
        // RepeatableRead keeps the job row read below stable until commit; when two workers race,
        // the database rejects one update and that worker ends up in the catch block.
        await using var transaction = await db.Database.BeginTransactionAsync(
            System.Data.IsolationLevel.RepeatableRead, ct);
        try
        {
            LocksetIntegrationJob? job = await db.LocksetIntegrationJobs
                .FirstOrDefaultAsync(x => x.Id == jobId, ct);

            // A missing job or one already past Pending leaves nothing to promote, so the call
            // reports false without writing.
            if (job is null || job.Status != "Pending")
            {
                await transaction.RollbackAsync(ct);
                return false;
            }

            job.Status    = "Running";
            job.StartedAt = now;
            await db.SaveChangesAsync(ct);
            await transaction.CommitAsync(ct);
            return true;
        }
        catch
        {
            // Any failure, including a rejected concurrent update or cancellation, is rolled back
            // and reported as false rather than thrown.
            await transaction.RollbackAsync(ct);
            return false;
        }
    }

    // ---------------------------------------------------------------------------
    // TryClaimItemAsync — atomic Pending→Running for a specific gateway item.
    // ---------------------------------------------------------------------------
    public static async Task<bool> TryClaimItemAsync(
        MainDatabaseContext db,
        int itemId,
        DateTime now,
        CancellationToken ct)
    {
        // Same RepeatableRead pattern as the job promotion, applied to a single item row.
        await using var transaction = await db.Database.BeginTransactionAsync(
            System.Data.IsolationLevel.RepeatableRead, ct);
        try
        {
            LocksetIntegrationJobItem? item = await db.LocksetIntegrationJobItems
                .FirstOrDefaultAsync(x => x.Id == itemId, ct);

            if (item is null || item.Status != "Pending")
            {
                await transaction.RollbackAsync(ct);
                return false;
            }

            item.Status      = "Running";
            item.ProcessedAt = now;
            // RetryCount grows only on a successful claim, so an item stored with 0 reads 1 after
            // its first claim; a lost claim leaves it unchanged.
            item.RetryCount  += 1;
            await db.SaveChangesAsync(ct);
            await transaction.CommitAsync(ct);
            return true;
        }
        catch
        {
            // Errors are swallowed here as well, so a caller cannot tell a lost race from a
            // database failure.
            await transaction.RollbackAsync(ct);
            return false;
        }
    }

    // ---------------------------------------------------------------------------
    // GetRecentlyExpiredJobIdsAsync
    // Returns JobIds of jobs with Failed items whose MQTT-related expiry
    // was recorded at expireTime.
    // ---------------------------------------------------------------------------
    public static async Task<List<int>> GetRecentlyExpiredJobIdsAsync(
        MainDatabaseContext db,
        DateTime expireTime,
        CancellationToken ct)
    {
        DateTime from = expireTime.AddSeconds(-2);
        // Matches items whose ProcessedAt lies in the two seconds up to expireTime, so it finds items an
        // expiry pass stamped with that same now. The MQTT filter picks the
        // ExpireWaitingItemsAsync message, while the Running-timeout text has no MQTT and is not
        // found here. Each job id appears once.
        return await db.LocksetIntegrationJobItems
            .Where(i => i.Status == "Failed"
                     && i.ProcessedAt >= from
                     && i.ProcessedAt <= expireTime
                     && i.ErrorDetail != null
                     && i.ErrorDetail.Contains("MQTT"))
            .Select(i => i.LocksetJobId)
            .Distinct()
            .ToListAsync(ct);
    }

    // ---------------------------------------------------------------------------
    // UpsertSnapshotAsync — insert or update the applied-state snapshot.
    // locksetExternalId required — snapshot scoped per lockset.
    // ---------------------------------------------------------------------------
    public static async Task UpsertSnapshotAsync(
        MainDatabaseContext db,
        string locksetExternalId,
        string recordType,
        string recordId,
        string externalId,
        string dataHash,
        DateTime now,
        CancellationToken ct)
    {
        // The key is lockset, record type and record id; if several rows share that key, only the
        // first one found is updated.
        LocksetIntegrationSnapshot? snap = await db.LocksetIntegrationSnapshots
            .FirstOrDefaultAsync(s => s.LocksetExternalId == locksetExternalId
                                   && s.RecordType == recordType
                                   && s.RecordId == recordId, ct);

        // Neither branch saves, so the insert or change waits for the caller's next
        // SaveChangesAsync; the query above reads the database and does not see rows added but not
        // yet saved.
        if (snap is null)
        {
            db.LocksetIntegrationSnapshots.Add(new LocksetIntegrationSnapshot
            {
                LocksetExternalId = locksetExternalId,
                RecordType        = recordType,
                RecordId          = recordId,
                ExternalId        = externalId,
                DataHash          = dataHash,
                LastSyncedAt      = now,
                UpdatedAt         = now
            });
        }
        else
        {
            snap.ExternalId    = externalId;
            snap.DataHash      = dataHash;
            snap.LastSyncedAt  = now;
            snap.UpdatedAt     = now;
        }
    }

    // ---------------------------------------------------------------------------
    // DeleteSnapshotAsync — remove snapshot entry for a deleted record.
    // ---------------------------------------------------------------------------
    public static async Task DeleteSnapshotAsync(
        MainDatabaseContext db,
        string locksetExternalId,
        string recordType,
        string recordId,
        CancellationToken ct)
    {
        // Removes every row with the key, not just the first, and only marks them deleted until
        // the caller saves; no match removes nothing.
        List<LocksetIntegrationSnapshot> rows = await db.LocksetIntegrationSnapshots
            .Where(s => s.LocksetExternalId == locksetExternalId
                     && s.RecordType == recordType
                     && s.RecordId == recordId)
            .ToListAsync(ct);

        db.LocksetIntegrationSnapshots.RemoveRange(rows);
    }

    // ---------------------------------------------------------------------------
    // TrySetItemWaitingAsync — set item to WaitingCompletionResult after SendCommand SUCCESS.
    // ---------------------------------------------------------------------------
    public static async Task<bool> TrySetItemWaitingAsync(
        MainDatabaseContext db,
        int itemId,
        DateTime now,
        CancellationToken ct)
    {
        LocksetIntegrationJobItem? item = await db.LocksetIntegrationJobItems
            .FirstOrDefaultAsync(x => x.Id == itemId, ct);

        // Only a Running item may start waiting; anything else, such as an item already set to
        // Failed by ExpireStuckRunningItemsAsync, returns false.
        if (item is null || item.Status != "Running") return false;

        item.Status      = "WaitingCompletionResult";
        // ProcessedAt is restamped so the fallback pass in ExpireWaitingItemsAsync measures age
        // from the moment waiting began.
        item.ProcessedAt = now;
        // No transaction is used here; a save error is reported as false.
        try
        {
            await db.SaveChangesAsync(ct);
            return true;
        }
        catch
        {
            return false;
        }
    }

    // ---------------------------------------------------------------------------
    // ExpireStuckRunningItemsAsync — first pass: Running items stuck > ItemExpireMinutes.
    // Marked Failed immediately since Running + ProcessedAt stale = definitely stuck.
    // ---------------------------------------------------------------------------
    public static async Task<List<int>> ExpireStuckRunningItemsAsync(
        MainDatabaseContext db,
        DateTime now,
        CancellationToken ct)
    {
        DateTime threshold = now.AddMinutes(-ItemExpireMinutes);

        List<LocksetIntegrationJobItem> stuckItems = await db.LocksetIntegrationJobItems
            .Where(i => i.Status == "Running" && i.ProcessedAt < threshold)
            .ToListAsync(ct);

        // Returns an empty list without saving when nothing is stuck.
        if (!stuckItems.Any()) return [];

        foreach (LocksetIntegrationJobItem item in stuckItems)
        {
            item.Status      = "Failed";
            item.ErrorDetail = "Timeout — item stuck in Running state, no response received.";
            item.ProcessedAt = now;
        }

        await db.SaveChangesAsync(ct);

        // Returns each affected job id once; three stuck items of job 7 and one of job 9 give [7,
        // 9].
        return [.. stuckItems.Select(i => i.LocksetJobId).Distinct()];
    }

    // ---------------------------------------------------------------------------
    // ExpireWaitingItemsAsync
    //
    // Two passes over items in WaitingCompletionResult:
    //
    // Pass 1 — Expired pending configures: the item has unconfirmed pending
    //   configure entries and none of them is still within its ExpiresAt.
    //
    // Pass 2 — Fallback: ProcessedAt < now - ItemExpireMinutes and the item
    //   has no unconfirmed pending configure entry at all.
    //
    // Matching items are marked Failed. Returns true if any item was expired.
    // ---------------------------------------------------------------------------
    public static async Task<bool> ExpireWaitingItemsAsync(
        MainDatabaseContext db,
        DateTime now,
        CancellationToken ct)
    {
        DateTime fallback = now.AddMinutes(-ItemExpireMinutes);
        // The text contains MQTT, which is the marker GetRecentlyExpiredJobIdsAsync filters on.
        string   timeoutMsg = $"Timeout — no MQTT confirmation received.";

        // Pass 1 example at now 10:00: an item with unconfirmed configures expiring at 9:58 and
        // 9:59 matches. If it also had one expiring at 10:01, it would not match. An item whose
        // configures are all confirmed never matches this pass.
        List<int> expiredConfigureIds = await db.LocksetIntegrationJobItems
            .Where(i =>
                i.Status == "WaitingCompletionResult" &&
                db.LocksetIntegrationPendingConfigures.Any(p =>
                    p.JobItemId   == i.Id &&
                    p.ConfirmedAt == null) &&
                !db.LocksetIntegrationPendingConfigures.Any(p =>
                    p.JobItemId   == i.Id &&
                    p.ConfirmedAt == null &&
                    p.ExpiresAt   > now))
            .Select(i => i.Id)
            .ToListAsync(ct);

        // Pass 2 covers items with no open configure entry, either because none was recorded or
        // because all were confirmed, and uses ProcessedAt age instead. With ItemExpireMinutes 8
        // and now 10:00, ProcessedAt 9:51 matches and 9:53 does not.
        List<int> fallbackIds = await db.LocksetIntegrationJobItems
            .Where(i =>
                i.Status == "WaitingCompletionResult" &&
                i.ProcessedAt < fallback &&
                !db.LocksetIntegrationPendingConfigures.Any(p =>
                    p.JobItemId   == i.Id &&
                    p.ConfirmedAt == null))
            .Select(i => i.Id)
            .ToListAsync(ct);

        // Both id sets are merged into one in-memory list, so the next query sends Contains to the
        // database as a plain list of values.
        List<int> all = expiredConfigureIds.Union(fallbackIds).Distinct().ToList();

        if (!all.Any()) return false;

        // Fetch actual items — now safe to use Contains with simple list
        List<LocksetIntegrationJobItem> items = await db.LocksetIntegrationJobItems
            .Where(i => all.Contains(i.Id) &&
                        i.Status == "WaitingCompletionResult")
            .ToListAsync(ct);

        // The loop only sees items still waiting at load time, because the query rechecks the
        // status; an item confirmed in between keeps its Success.
        foreach (LocksetIntegrationJobItem item in items)
        {
            item.Status      = "Failed";
            item.ErrorDetail = timeoutMsg;
            item.ProcessedAt = now;
        }

        await db.SaveChangesAsync(ct);
        // Returns true whenever ids were found, even if every one had left the waiting state
        // before the load and nothing changed.
        return true;
    }

    // ---------------------------------------------------------------------------
    // TrySetItemSuccessAsync — final atomic transition to Success.
    // ---------------------------------------------------------------------------
    public static async Task<bool> TrySetItemSuccessAsync(
        MainDatabaseContext db,
        int itemId,
        DateTime now,
        CancellationToken ct)
    {
        // Force re-read from DB — item may have been modified by concurrent worker
        // within the same replica. Detach cached entity and reload.
        LocksetIntegrationJobItem? cached = db.LocksetIntegrationJobItems
            .Local.FirstOrDefault(x => x.Id == itemId);
        // Without the detach, EF Core's identity resolution would return the tracked instance with
        // its old status instead of the freshly read values.
        if (cached is not null)
            db.Entry(cached).State = Microsoft.EntityFrameworkCore.EntityState.Detached;

        LocksetIntegrationJobItem? item = await db.LocksetIntegrationJobItems
            .FirstOrDefaultAsync(x => x.Id == itemId, ct);

        // Only a waiting item can succeed, so a confirmation that arrives after an expiry pass set
        // Failed returns false and does not overwrite it.
        if (item is null || item.Status != "WaitingCompletionResult") return false;

        item.Status      = "Success";
        item.ProcessedAt = now;
        // ErrorDetail is cleared so a successful item carries no leftover error text.
        item.ErrorDetail = null;
        await db.SaveChangesAsync(ct);
        return true;
    }

    // ---------------------------------------------------------------------------
    // FinalizeJobAsync — atomic close with transaction.
    //
    // Closes when: NO items pending/running/waiting remain.
    // No global timeout — lifecycle driven by item status.
    // ---------------------------------------------------------------------------
    public static async Task<bool> FinalizeJobAsync(
        MainDatabaseContext db,
        int jobId,
        DateTime now,
        CancellationToken ct)
    {
        await using var transaction = await db.Database.BeginTransactionAsync(
            System.Data.IsolationLevel.RepeatableRead, ct);
        try
        {
            // Still in progress — nothing to do
            bool hasPending = await db.LocksetIntegrationJobItems.AnyAsync(x =>
                x.LocksetJobId == jobId &&
                (x.Status == "Pending" || x.Status == "Running" || x.Status == "WaitingCompletionResult"), ct);
            // Any item still Pending, Running or waiting keeps the job open; a job with zero items
            // passes this check and closes as Done.
            if (hasPending) { await transaction.RollbackAsync(ct); return false; }

            bool hasFailed = await db.LocksetIntegrationJobItems.AnyAsync(x =>
                x.LocksetJobId == jobId && x.Status == "Failed", ct);

            // One Failed item makes the whole job Failed: nine Success and one Failed give Failed,
            // while ten Success give Done.
            string finalStatus = hasFailed ? "Failed" : "Done";

            LocksetIntegrationJob? job = await db.LocksetIntegrationJobs
                .FirstOrDefaultAsync(x => x.Id == jobId, ct);

            // Only a Running job is closed, so a second finalize after the first commit finds Done
            // or Failed and returns false.
            if (job is null || job.Status != "Running")
            {
                await transaction.RollbackAsync(ct);
                return false;
            }

            job.Status     = finalStatus;
            job.FinishedAt = now;
            await db.SaveChangesAsync(ct);
            await transaction.CommitAsync(ct);
            return true;
        }
        catch
        {
            await transaction.RollbackAsync(ct);

            // Unlike the promote and claim methods, errors here are rethrown after rollback, so
            // the caller sees the failure.
            throw;
        }
    }
}
