/*
 * Records when a credential permission push starts and settles the affected reader assignment rows
 * from the readers' result events, matched only by correlation. Before a push is saved, MarkSent
 * stamps the row's tracking columns. After the save, OnSavedAsync publishes the rows and replays
 * any results held in the early-result map for their correlations. ApplyEventsAsync keeps only
 * events with a known result action, resolves them against the tenant database, and publishes what
 * changed. BuildStatusesAsync turns rows into card-and-door statuses, used both for real-time
 * pushes and for GetCredentialStatusesAsync queries.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.Extensions.Logging;
using ProtectorNet.Controllers;
using ProtectorNet.Db;
using ProtectorNet.Kaba.DTO.Events;
using ProtectorNet.MultiTenant.Database;

namespace ProtectorNet.Obsidian.Kaba
{
    /// <summary>
    /// Tracks the acknowledged state of every credential being pushed to an EvoSaffire
    /// reader. Rows are marked pending before a push is sent and resolved when the
    /// matching permission event is processed. Events that arrive before their row is
    /// visible are kept for a bounded time until the save confirms the row.
    /// </summary>
    public partial class EvoSaffirePermissionTracker
    {
        /// <summary>
        /// Results held longer than this are pruned by RememberEarlyResult; for example, a result
        /// recorded 31 minutes ago is dropped at the next sweep.
        /// </summary>
        private readonly static TimeSpan EarlyResultLifetime = TimeSpan.FromMinutes(30);

        readonly ITenantDatabaseLocator _databaseLocator;
        readonly IRealtimeNotificationReporter _realtimeNotificationReporter;
        readonly ILogger<EvoSaffirePermissionTracker> _logger;

        /// <summary>
        /// These are the columns MarkSent forces into the update; the names come from nameof, so
        /// renaming a property keeps this list in step.
        /// </summary>
        private readonly static string[] TrackingColumns =
        {
            nameof(EvoSaffireReaderAssignment.CorrelationId),
            nameof(EvoSaffireReaderAssignment.RequestType),
            nameof(EvoSaffireReaderAssignment.SyncStatus),
            nameof(EvoSaffireReaderAssignment.RequestedOn),
            nameof(EvoSaffireReaderAssignment.ConfirmedOn)
        };

        /// <summary>
        /// Holds result events that arrived before the row carrying the correlation had become
        /// visible to this process. Keyed by correlation, with a bounded lifetime.
        /// </summary>
        private readonly ConcurrentDictionary<string, (Guid TenantId, KabaPermissionEvent Result, DateTime RecordedOn)> _earlyResults = new();
        /// <summary>
        /// Holds the time of the last prune sweep; since it starts at construction time, the first
        /// sweep happens at least one minute after startup.
        /// </summary>
        private DateTime _earlyResultsPrunedOn = DateTime.UtcNow;

        public EvoSaffirePermissionTracker(ITenantDatabaseLocator databaseLocator, IRealtimeNotificationReporter realtimeNotificationReporter, ILogger<EvoSaffirePermissionTracker> logger)
        {
            _databaseLocator = databaseLocator;
            _realtimeNotificationReporter = realtimeNotificationReporter;
            _logger = logger;
        }

        /// <summary>
        /// Arms a row for a push that is about to be sent, and marks the tracking columns
        /// as modified so the save writes them.
        /// </summary>
        public static void MarkSent(MainDatabaseContext db, EvoSaffireReaderAssignment assignment, string? correlationId, EvoSaffirePermissionRequestType requestType)
        {
            // A null correlation leaves SyncStatus at the enum's default value rather than
            // Pending, so PendingRows can never match that row.
            assignment.CorrelationId = correlationId;
            assignment.RequestType = requestType;
            assignment.SyncStatus = correlationId == null
                ? default : EvoSaffireCredentialSyncState.Pending;
            // RequestedOn is stamped on every call and ConfirmedOn is cleared, so a row armed
            // again after an earlier confirmation shows no stale confirmation time.
            assignment.RequestedOn = DateTime.UtcNow;
            assignment.ConfirmedOn = null;

            EntityEntry<EvoSaffireReaderAssignment> entry = db.Entry(assignment);
            // Only an attached, existing row gets its columns flagged, while Added and Detached
            // entries are left alone; forcing IsModified writes a column even when its value
            // equals the original, such as a re-sent push with the same RequestType.
            if (entry.State == EntityState.Modified || entry.State == EntityState.Unchanged)
            {
                foreach (string column in TrackingColumns)
                    entry.Property(column).IsModified = true;
            }
        }

        /// <summary>
        /// Publishes the state of the rows just synchronized by a save, then applies any
        /// results that arrived before those rows were saved.
        /// </summary>
        public async Task OnSavedAsync(Guid tenantId, IReadOnlyCollection<EvoSaffireReaderAssignment> assignments)
        {
            // Any failure is logged and swallowed, so this method never throws to its caller after
            // the save has already committed.
            try
            {
                // Publish the synchronization itself before a terminal state: the UI needs to
                // see the pending state it is confirming.
                await SendAsync(tenantId, assignments.Where(a => a.SyncStatus != EvoSaffireCredentialSyncState.Unknown).ToList());

                // Only rows still Pending with a correlation can have a held result; two saved
                // rows sharing correlation X both look up X, and the first TryRemove takes the
                // entry, so it is applied once.
                List<KabaPermissionEvent> early = new();
                foreach (EvoSaffireReaderAssignment assignment in assignments.Where(
                    a => a.SyncStatus == EvoSaffireCredentialSyncState.Pending && a.CorrelationId != null))
                {
                    // The tenant check keeps a result recorded for one tenant from settling
                    // another tenant's row that carries the same correlation.
                    if (_earlyResults.TryRemove(assignment.CorrelationId!, out (Guid TenantId, KabaPermissionEvent Result, DateTime RecordedOn) kept)
                        && kept.TenantId == tenantId)
                    {
                        early.Add(kept.Result);
                    }
                }

                // Replayed results pass rememberUnmatched as false, while the public overload
                // always passes true.
                if (early.Count > 0)
                    await ApplyEventsAsync(tenantId, early, rememberUnmatched: false);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "EvoSaffire: Unable to send the state of {rowCount} pushed permissions.", assignments.Count);
            }
        }

        /// <summary>
        /// Resolves pending assignments from the permission result events of a request.
        /// </summary>
        public Task ApplyEventsAsync(Guid tenantId, IReadOnlyCollection<KabaPermissionEvent> events)
            => ApplyEventsAsync(tenantId, events, rememberUnmatched: true);

        /// <summary>
        /// Events with no correlation, or with an action ResultOf does not map, are dropped before
        /// any database is opened; all remaining results share one context and one publish.
        /// </summary>
        private async Task ApplyEventsAsync(Guid tenantId, IReadOnlyCollection<KabaPermissionEvent> events, bool rememberUnmatched)
        {
            try
            {
                // Events are resolved only by their correlation, never matched by credential
                // and device: a late event from an earlier request targeting the same device
                // must not confirm a newer attempt, and an event that carries no correlation
                // cannot be attributed to any push this process knows about.
                List<KabaPermissionEvent> results = events
                    .Where(e => !String.IsNullOrEmpty(e.CorrelationId) && ResultOf(e.Action) != null)
                    .ToList();

                if (results.Count == 0)
                    return;

                // A tenant whose database cannot be located is skipped without anything being
                // logged.
                await using MainDatabaseContext? db = await _databaseLocator.LocateDatabase(tenantId);
                if (db == null)
                    return;

                List<EvoSaffireReaderAssignment> changed = new();
                // Results are applied one at a time in event order, so two results for the same
                // correlation are handled one after the other against the same context.
                foreach (KabaPermissionEvent result in results)
                    changed.AddRange(await ApplyResultAsync(db, tenantId, result, rememberUnmatched));

                // The already open context is reused for publishing instead of locating the
                // database a second time.
                await SendAsync(tenantId, db, changed);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "EvoSaffire: Unable to apply {eventCount} permission events.", events.Count);
            }
        }

        /// <summary>
        /// AsNoTracking keeps the returned rows out of the change tracker; only Pending rows match,
        /// so a correlation already Confirmed or Failed yields nothing.
        /// </summary>
        private static IQueryable<EvoSaffireReaderAssignment> PendingRows(MainDatabaseContext db, string correlationId)
            => db.EvoSaffireReaderAssignments.AsNoTracking()
                .Where(a => a.CorrelationId == correlationId && a.SyncStatus == EvoSaffireCredentialSyncState.Pending);

        private void RememberEarlyResult(Guid tenantId, KabaPermissionEvent result)
        {
            DateTime now = DateTime.UtcNow;
            // The indexer overwrites an earlier held result with the same correlation, so only the
            // latest one is kept.
            _earlyResults[result.CorrelationId!] = (tenantId, result, now);

            // Pruning runs at most once a minute; a call 40 seconds after the last sweep only
            // stores, while one 65 seconds after it also sweeps.
            if (now - _earlyResultsPrunedOn < TimeSpan.FromMinutes(1))
                return;

            _earlyResultsPrunedOn = now;
            // The expired keys are copied with ToList before removal, so the sweep does not remove
            // entries while still enumerating its own query.
            foreach (string expired in _earlyResults.Where(e => now - e.Value.RecordedOn > EarlyResultLifetime).Select(e => e.Key).ToList())
                _earlyResults.TryRemove(expired, out _);
        }

        /// <summary>
        /// Create, update and delete outcomes are mapped alike; any other action returns null,
        /// which makes ApplyEventsAsync ignore the event.
        /// </summary>
        private static EvoSaffireCredentialSyncState? ResultOf(string action) => action switch
        {
            "credentialPermissionCreated" => EvoSaffireCredentialSyncState.Synced,
            "credentialPermissionUpdated" => EvoSaffireCredentialSyncState.Synced,
            "credentialPermissionDeleted" => EvoSaffireCredentialSyncState.Synced,
            "createCredentialPermissionFailed" => EvoSaffireCredentialSyncState.Failed,
            "updateCredentialPermissionFailed" => EvoSaffireCredentialSyncState.Failed,
            "deleteCredentialPermissionFailed" => EvoSaffireCredentialSyncState.Failed,
            _ => null
        };

        /// <summary>
        /// Looks up the live state of the credentials a UI query is about. Rows are matched
        /// against the locksets visible to the caller.
        /// </summary>
        public async Task<List<EvoSaffireCredentialStatus>> GetCredentialStatusesAsync(MainDatabaseContext db, IQueryable<EvoSaffireLockset> visibleLocksets, List<string> credentialIds, CancellationToken cancellationToken)
        {
            // Rows for every requested credential are loaded regardless of device;
            // BuildStatusesAsync then limits them to what the caller may see through
            // visibleLocksets.
            List<EvoSaffireReaderAssignment> assignments = await db.EvoSaffireReaderAssignments.AsNoTracking()
                .Where(a => credentialIds.Contains(a.CredentialId))
                .ToListAsync(cancellationToken);

            List<EvoSaffireCredentialStatus> statuses = await BuildStatusesAsync(db, visibleLocksets, assignments, cancellationToken);
            // Sorting by card and then by door name gives the UI a stable order.
            return statuses.OrderBy(s => s.CardId).ThenBy(s => s.DoorName).ToList();
        }

        private async Task SendAsync(Guid tenantId, List<EvoSaffireReaderAssignment> assignments)
        {
            // Returns before opening a database when no client of the tenant is connected.
            if (assignments.Count == 0 || !_realtimeNotificationReporter.HasConnections(tenantId))
                return;

            await using MainDatabaseContext? db = await _databaseLocator.LocateDatabase(tenantId);
            if (db == null)
                return;

            await SendAsync(tenantId, db, assignments);
        }

        private async Task SendAsync(Guid tenantId, MainDatabaseContext db, List<EvoSaffireReaderAssignment> assignments)
        {
            if (assignments.Count == 0 || !_realtimeNotificationReporter.HasConnections(tenantId))
                return;

            // Publishing passes all of the tenant's locksets rather than a caller-limited set, and
            // uses CancellationToken.None.
            List<EvoSaffireCredentialStatus> statuses = await BuildStatusesAsync(db, db.EvoSaffireLocksets, assignments, CancellationToken.None);
            if (statuses.Count > 0)
                await _realtimeNotificationReporter.EvoCredentialStatus(tenantId, statuses);
        }

        private static async Task<List<EvoSaffireCredentialStatus>> BuildStatusesAsync(MainDatabaseContext db, IQueryable<EvoSaffireLockset> locksets, List<EvoSaffireReaderAssignment> assignments, CancellationToken cancellationToken)
        {
            List<EvoSaffireCredentialStatus> statuses = new();
            if (assignments.Count == 0)
                return statuses;

            // Device and card ids are made distinct, so each lookup query gets a short list to
            // match against.
            List<string> deviceIds = assignments.Select(a => a.KabaDeviceId).Distinct().ToList();
            List<int> cardIds = assignments.Where(a => a.CardId != null).Select(a => a.CardId!.Value).Distinct().ToList();

            // When several non-deleted locksets share a device id, the first one returned is used
            // as the door.
            var doorsByDevice = (await locksets.FilterSoftDeleted()
                    .Where(l => deviceIds.Contains(l.KabaEvoDeviceId))
                    .Select(l => new { l.Id, l.Name, l.KabaEvoDeviceId })
                    .ToListAsync(cancellationToken))
                .GroupBy(l => l.KabaEvoDeviceId)
                .ToDictionary(g => g.Key, g => g.First());

            // Cards without a user are excluded, so rows for those cards produce no status.
            var usersByCard = await db.Cards.FilterSoftDeleted()
                .Where(c => cardIds.Contains(c.Id) && c.UserId != null)
                .Select(c => new { c.Id, UserId = c.UserId!.Value })
                .ToDictionaryAsync(c => c.Id, cancellationToken);

            foreach (EvoSaffireReaderAssignment assignment in assignments)
            {
                // A row is skipped when its device has no visible lockset, it has no card, or its
                // card is deleted or has no user; three rows, one with an unassigned card, yield
                // two statuses.
                if (!doorsByDevice.TryGetValue(assignment.KabaDeviceId, out var door)
                    || assignment.CardId == null || !usersByCard.TryGetValue(assignment.CardId.Value, out var card))
                {
                    continue;
                }

                // RequestType is reported only once a push has been tracked; a row whose state is
                // None shows null even if its column holds an earlier value.
                statuses.Add(new EvoSaffireCredentialStatus
                {
                    CardId = card.Id,
                    UserId = card.UserId,
                    DoorId = door.Id,
                    DoorName = door.Name,
                    State = assignment.SyncStatus,
                    RequestType = assignment.SyncStatus == EvoSaffireCredentialSyncState.Unknown ? null : assignment.RequestType,
                    StartedOn = assignment.StartedOn,
                    ExpiresOn = assignment.ExpiresOn,
                    UserTimeZoneId = assignment.UserTimeZoneId,
                    RequestedOn = assignment.RequestedOn,
                    ConfirmedOn = assignment.ConfirmedOn
                });
            }

            return statuses;
        }
    }
}
