/*
 * Pushes credential database updates to the locks behind one gateway, one update at a time, and
 * records each as confirmed, skipped or requeued. Start loads every lock through AddLockset, which
 * builds a status context per lock and requeues unfinished update rows, then starts UpdateLoop.
 * UpdateAsync saves a new Queued row and enqueues it. UpdateLoop moves the head of the queue
 * through Idle, Send and Wait, polling the lock's context and reporting progress to the web server
 * through NotifyStatus. Gateway audits handled in _session_OnAudit complete the context's
 * TaskCompletionSource and clear Busy. ClearAsync and the loop share _clearedLockId, so a cleared
 * lock's active update is dropped on the loop's next pass.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ProtectorNet.Db;
using ProtectorNet.Lockset.Schlage.Common.DTO.CredentialDataStructures;
using ProtectorNet.Lockset.Schlage.Common.DTO.Enums;
using ProtectorNet.Lockset.Schlage.Common.DTO.GatewayResponses;
using ProtectorNet.Lockset.Schlage.Middleware;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Http.Json;

namespace ProtectorNet.Lockset.Schlage;

public class SchlageDatabaseDirector
{
    private readonly IServiceProvider _serviceProvider;
    private readonly ILogger<SchlageDatabaseDirector> _logger;
    private readonly GatewaySession _session;
    private CancellationTokenSource _cts;
    /// <summary>
    /// One status context per lock id, shared by the loop, the audit handler and the public
    /// methods; entries are added lazily with GetOrAdd and removed only by ClearAsync.
    /// </summary>
    private readonly ConcurrentDictionary<int, SchlageDbUpdateContext> _deviceContexts = new();
    /// <summary>
    /// Pending update rows in arrival order. ClearAsync filters one lock's entries out of it in
    /// place.
    /// </summary>
    private ConcurrentQueue<SchlageLockDbUpdate> _updateQueue = new();
    /// <summary>
    /// Lock id handed from ClearAsync to UpdateLoop; zero means nothing to drop, and
    /// Interlocked.Exchange on both sides makes each clear be seen once.
    /// </summary>
    private int _clearedLockId;
    /// <summary>
    /// Set by SendDatabaseUpdate when it declines to send, so the Send step can report why; null
    /// after a failed send means a plain error is reported.
    /// </summary>
    private string _sendWaitReason;

    private const string BusyWaitReason = "Lockset Is Busy With Another Database Update, Waiting";
    private const string SuspendedWaitReason = "Gateway Paused The Update Until The Lockset Is Ready, Waiting";
    private const string NotLinkedWaitReason = "Lockset Is Not Linked To The Gateway, Waiting";
    private const string GatewayDisconnectedWaitReason = "Gateway Is Disconnected, The Update Continues When It Reconnects";
    private static readonly TimeSpan StatusMessageTimeout = TimeSpan.FromSeconds(10);
    /// <summary>
    /// True while status messages are failing, so NotifyStatus logs only the change into and out of
    /// that state instead of every failure.
    /// </summary>
    private bool _statusLinkDown;

    /// <summary>
    /// Current phase of UpdateLoop for the Active update; Idle means the next queued update is
    /// taken on the next pass.
    /// </summary>
    public DatabaseUpdateStep Step { get; protected set; }
    public SchlageLockDbUpdate Active { get; protected set; }
    /// <summary>
    /// Context of the lock that owns Active; Reset and the cleared-lock path set both back
    /// together.
    /// </summary>
    public SchlageDbUpdateContext ActiveContext { get; protected set; }
    public int QueueLength => _updateQueue.Count;

    public SchlageDatabaseDirector(
        ILogger<SchlageDatabaseDirector> logger,
        GatewaySession session, 
        IServiceProvider serviceProvider)
    {
        _logger = logger;
        _session = session;
        // Subscribed for the director's lifetime; these audits are what finally confirm the update
        // being waited on.
        _session.OnAudit += _session_OnAudit;
        _serviceProvider = serviceProvider;
    }

    public async Task Start()
    {
        // Each method takes its own database context from the session and disposes it when done,
        // so no context is shared between methods.
        var db = await _session.GetDb();

        try
        {
            // Soft-deleted locks are filtered out, so their leftover update rows are not requeued
            // at startup.
            List<SchlageLock> locksets = await db.SchlageLocks
                .FilterSoftDeleted()
                .Where(e => e.ParentPanelId == _session.GatewayId)
                .ToListAsync();

            foreach (SchlageLock lockset in locksets)
                await AddLockset(lockset);

            // Created after loading, so the loop starts with every existing lock context and
            // pending row already in place.
            _cts = new();
            // The loop is not awaited; it runs until Stop cancels _cts, and it checks the token
            // only at the end of each pass.
            _ = Task.Factory.StartNew(UpdateLoop);
        }
        finally
        {
            db?.Dispose();
        }
    }

    public async Task AddLockset(SchlageLock lockset)
    {
        var db = await _session.GetDb();

        try
        {
            // Completed and Skipped rows are final; every other state is a candidate to resume or
            // resend.
            List<SchlageLockDbUpdate> updates = await db.SchlageLockDbUpdates
                .Include(e => e.Lock)
                .Where(e => e.LockId == lockset.Id && 
                    e.State != SchlageLockDbUpdateState.Completed &&
                    e.State != SchlageLockDbUpdateState.Skipped)
                .ToListAsync();

            // GetOrAdd keeps an existing context if the lock was already added, so a second call
            // does not reset its Busy or progress state.
            SchlageDbUpdateContext context = _deviceContexts.GetOrAdd(lockset.Id,
                new SchlageDbUpdateContext(lockset.LinkId, lockset.SerialNumberShort, _session));

            // Refreshed before the switch so Status reflects the gateway's current view of this
            // lock's database.
            await context.Refresh();

            SchlageLockDbUpdate inProgress = updates.FirstOrDefault(
                e => e.State == SchlageLockDbUpdateState.InProgress);

            // Only the first InProgress row is checked against the gateway status.
            if  (inProgress!= null)
            {
                switch (context.Status)
                {
                    // The gateway already finished this download but no confirmation was recorded,
                    // so the row is closed as Skipped rather than sent again.
                    case DbDownloadStatus.Complete:
                        inProgress.State = SchlageLockDbUpdateState.Skipped;
                        inProgress.CompletedOn = DateTime.UtcNow;

                        await db.SaveChangesAsync();
                        break;
                    // Still downloading or processing on the gateway, so the update becomes Active
                    // again instead of being sent a second time.
                    case DbDownloadStatus.InProgress:
                        Active = inProgress;
                        ActiveContext = context;
                        Step = inProgress.State == SchlageLockDbUpdateState.Queued ?
                            DatabaseUpdateStep.Send : DatabaseUpdateStep.Wait;
                        break;
                    default: break;
                }
            }

            // Oldest first by CreatedOn, so a lock's updates go out in the order they were
            // generated. A row just made Active is already being waited on, so it is not queued
            // to be sent again.
            foreach (SchlageLockDbUpdate update in updates.Where(e => e != Active && e.State != SchlageLockDbUpdateState.Completed && e.State != SchlageLockDbUpdateState.Skipped).OrderBy(e => e.CreatedOn))
                _updateQueue.Enqueue(update);

            _logger.LogDebug("{DeviceName} DB Update Status={Status} Download={DownloadPercent}% Process={ProcessPercent}% Queue={updates}",
                lockset.Name, context.Status, context.DownloadPercent, context.ProcessPercent, 
                updates.Where(e => e.State != SchlageLockDbUpdateState.Completed).Count());
        }
        finally
        {
            db?.Dispose();
        }
    }

    public void Stop()
    {
        // Only requests cancellation; the loop finishes its current pass before it sees the token.
        _cts.Cancel();
    }

    /// <summary>
    /// Keeps the context's LinkId matched to a relinked lock, so later sends and audit matching use
    /// the new id; unknown lock ids are ignored.
    /// </summary>
    public void ChangeLink(int lockId, string linkId)
    {
        if (_deviceContexts.TryGetValue(lockId, out SchlageDbUpdateContext context))
            context.ChangeLink(linkId);
    }

    public bool TryGetActiveDevice(out SchlageDbUpdateContext context)
    {
        // When Active is null the lookup uses key 0, which returns false unless a context is
        // stored under 0.
        return _deviceContexts.TryGetValue(Active?.LockId ?? 0, out context);
    }

    public async Task ClearAsync(SchlageLock lockset)
    {
        var db = await _session.GetDb();

        try
        {
            // A lock with no context is not tracked here, so nothing is deleted from the database
            // for it either.
            if (_deviceContexts.TryGetValue(lockset.Id, out var deviceContext))
            {
                await deviceContext.Refresh();
                // The gateway is asked to drop its copy only while a database is pending or being
                // transferred. The delete is best effort and any failure is ignored, so local
                // clearing always goes ahead.
                if (deviceContext.Status == DbDownloadStatus.Empty || 
                deviceContext.Status == DbDownloadStatus.InProgress ||
                deviceContext.Status == DbDownloadStatus.Suspended)
                {
                    try
                    {
                        await _session.SendRequest<string>(
                        HttpMethod.Delete, $"/edgeDevices/{lockset.LinkId}/database",
                        null);
                    }
                    catch (Exception) { }
                }

                // Bulk deletes run straight in the database without loading
                // rows or calling SaveChanges.
                await db.SchlageLockDbUpdates.Where(e => e.LockId == lockset.Id)
                    .ExecuteDeleteAsync();

                await db.SchlageLockCredentials.
                    Where(e => e.LockSerialNumber == lockset.SerialNumberShort)
                    .ExecuteDeleteAsync();

                // Filters this lock's rows out of the queue in place, keeping the other rows in
                // their order.
                int queued = _updateQueue.Count;
                for (int i = 0; i < queued && _updateQueue.TryDequeue(out var pending); i++)
                    if (pending.LockId != lockset.Id)
                        _updateQueue.Enqueue(pending);

                deviceContext.Busy = false;

                // Tells UpdateLoop to drop the active update if it belongs to this lock; the loop
                // reads and zeroes this value at the top of its next pass.
                Interlocked.Exchange(ref _clearedLockId, lockset.Id);

                // The next AddLockset or UpdateAsync for this lock creates a fresh context.
                _deviceContexts.TryRemove(lockset.Id, out _);
            }
        }
        finally
        {
            db?.Dispose();
        }
    }

    public async Task<SchlageLockDbUpdate> UpdateAsync(SchlageLock lockset)
    {
        // The generator is built per call, with the session passed as an extra constructor
        // argument; its ScheduleMap is read only after GenerateDatabase has run.
        SchlageDatabaseGenerator generator = ActivatorUtilities.
            CreateInstance<SchlageDatabaseGenerator>(_serviceProvider, _session);

        EngageCredential database = await generator.GenerateDatabase(lockset);

        return await UpdateAsync(lockset, database, generator.ScheduleMap);
    }

    public async Task<SchlageLockDbUpdate> UpdateAsync(SchlageLock lockset,
        EngageCredential database, Dictionary<int, List<int>> scheduleMap)
    {
        var db = await _session.GetDb();

        try
        {
            // Contents holds the JSON body that is later sent to the gateway as it is. The add,
            // update and delete counts are used for logging, and CredentialCount counts the lock's
            // stored credential rows at the time the update is queued.
            var updateContext = new SchlageLockDbUpdate()
            {
                CreatedOn = DateTime.UtcNow,
                State = SchlageLockDbUpdateState.Queued,
                Contents = Newtonsoft.Json.JsonConvert.SerializeObject(database),
                ScheduleMap = Newtonsoft.Json.JsonConvert.SerializeObject(scheduleMap),
                AddCount = database.DB.UserRecord.Add.Count,
                UpdateCount = database.DB.UserRecord.Update.Count,
                DeleteCount = database.DB.UserRecord.Delete.Count,
                CredentialCount = await db.SchlageLockCredentials
                    .CountAsync(e => e.LockSerialNumber == lockset.SerialNumberShort),
                LockId = lockset.Id
            };

            db.SchlageLockDbUpdates.Add(updateContext);

            // Saved before it is enqueued so the row has its database Id, which later steps use to
            // read it back and update it.
            await db.SaveChangesAsync();

            SchlageDbUpdateContext deviceContext = _deviceContexts.GetOrAdd(lockset.Id,
                new SchlageDbUpdateContext(lockset.LinkId, lockset.SerialNumberShort, _session));

            if (deviceContext.Status == DbDownloadStatus.Empty ||
                     deviceContext.Status == DbDownloadStatus.InProgress ||
                     deviceContext.Status == DbDownloadStatus.Suspended)
                updateContext.State = SchlageLockDbUpdateState.Queued;

            // Always enqueued, whatever the lock status; SendDatabaseUpdate decides whether it can
            // go out yet.
            _updateQueue.Enqueue(updateContext);

            return updateContext;
        }
        finally
        {
            db?.Dispose();
        }
    }

    /// <summary>
    /// Ends the current cycle. With requeue the update goes to the back of the queue, so updates
    /// queued in the meantime get a turn first. ActiveContext must be non-null here, and clearing
    /// its CompletionTime makes the next wait start a fresh one-minute window.
    /// </summary>
    private void Reset(bool requeue = false)
    {
        if (Active != null && requeue)
            _updateQueue.Enqueue(Active);

        Active = default;
        ActiveContext.CompletionTime = default;
        ActiveContext = default;
        Step = DatabaseUpdateStep.Idle;
    }

    /// <summary>
    /// Returns true only for a Suspended row that may resume, or after the gateway accepted the PUT
    /// and the row was marked InProgress. False means try again later, with _sendWaitReason saying
    /// why.
    /// </summary>
    private async Task<bool> SendDatabaseUpdate(SchlageLockDbUpdate update)
    {
        SchlageDbUpdateContext deviceContext;

        if (!_deviceContexts.TryGetValue(update.LockId, 
            out deviceContext))
            throw new Exception("Failed to find device context for lock " + update.LockId);

        // Busy means the gateway last reported this lock as occupied. A Busy flag older than one
        // minute, with no clearing audit, is treated as stale and dropped so the send can be tried
        // again.
        if (deviceContext.Busy) 
        {
            if (!deviceContext.IsBusyStale(TimeSpan.FromMinutes(1))) 
            {
                _sendWaitReason = BusyWaitReason;
                return false; 
            }

            _logger.LogWarning("Lockset {LinkId} was stuck Busy for over a minute with no DBUpdateComplete/LockConfigUpdated audit - clearing and retrying send.",
                deviceContext.LinkId);

            deviceContext.Busy = false; 
        }

        if (String.IsNullOrEmpty(deviceContext.LinkId))
        {
            _sendWaitReason = NotLinkedWaitReason;
            return false;
        }

        // Refreshed so the status checks below use the gateway's current state rather than a value
        // from an earlier pass.
        await deviceContext.Refresh();

        // A Suspended row was already sent once, so it resumes by returning true without a new PUT
        // as soon as the gateway no longer reports Suspended.
        if (update.State == SchlageLockDbUpdateState.Suspended)
        {
            if (deviceContext.Status == DbDownloadStatus.Suspended)
            {
                _sendWaitReason = SuspendedWaitReason;
                return false;
            }
            return true;
        }

        // These statuses mean the lock's database slot is occupied, so Busy is set and the send
        // waits for an audit or for the one-minute stale check.
        if (deviceContext.Status == DbDownloadStatus.Suspended ||  
            deviceContext.Status == DbDownloadStatus.Empty ||
            deviceContext.Status == DbDownloadStatus.InProgress)
        {
            deviceContext.Busy = true;
            _sendWaitReason = deviceContext.Status == DbDownloadStatus.Suspended ?
                SuspendedWaitReason : BusyWaitReason;
            return false;
        }

        try
        {
            // A 503 from the gateway arrives as an HttpRequestException and is handled below; any
            // other failure falls to the general catch.
            await _session.SendRequest<string>(
                HttpMethod.Put, $"/edgeDevices/{deviceContext.LinkId}/database",
                update.Contents);

            update.State = SchlageLockDbUpdateState.InProgress;
            update.SentOn = DateTime.UtcNow;

            // A fresh TaskCompletionSource for each send, so the Wait step waits on a task that
            // only an audit arriving after this send can complete.
            deviceContext.OnDbCompleted = new TaskCompletionSource();

            _logger.LogInformation("Sending database update for lockset {LinkId} " +
                "with {AddCount} adds, {UpdateCount} updates, and {DeleteCount} deletes.",
                deviceContext.LinkId, update.AddCount, update.UpdateCount, update.DeleteCount);

            // Update the DB, status will be checked after sending database
            using var db = await _session.GetDb();

            // Read again by Id in a new context, because the update object was loaded by a context
            // that has already been disposed.
            var rec = await db.SchlageLockDbUpdates.Where(e => e.Id == update.Id).FirstOrDefaultAsync();

            rec.State = update.State;
            rec.SentOn = update.SentOn;
            // Status is set back to Empty so the Wait step cannot mistake the previous download's
            // Complete status for this one before its next Refresh.
            deviceContext.Status = DbDownloadStatus.Empty;

            await db.SaveChangesAsync();
        }
        catch (HttpRequestException httpEx) when (httpEx.StatusCode == HttpStatusCode.ServiceUnavailable)
        {
            // A 503 means the lock is still processing another database, so it is marked Busy and
            // retried later rather than treated as a failure.
            _logger.LogError("Gateway reports lockset {LinkId} is currently processing another DB. Requeuing until gateway reports complete.",
                deviceContext.LinkId);
            deviceContext.Busy = true;
            _sendWaitReason = BusyWaitReason;
            return false;
        }
        catch (Exception ex)
        {
            // Other failures are logged and retried. The reason stays null unless the websocket is
            // down, so the loop reports a generic error.
            _logger.LogError("Failed to send database update for lockset {LinkId}: {Message}",
                deviceContext.LinkId, ex.Message);
            
            if (!_session.isWebSocketOpen)
                _sendWaitReason = GatewayDisconnectedWaitReason;

            return false;
        }

        return true;
    }

    /// <summary>
    /// Writes the state to both the in-memory update and its row; a missing row is left alone, and
    /// CompletedOn is stamped only for the two final states.
    /// </summary>
    private async Task UpdateDatabaseState(SchlageLockDbUpdate update,
        SchlageLockDbUpdateState state)
    {
        if (!_deviceContexts.TryGetValue(update.LockId,
            out var deviceContext))
            throw new Exception("Failed to find device context for lock " + update.LockId);

        update.State = state;

        if (state == SchlageLockDbUpdateState.Skipped ||
            state == SchlageLockDbUpdateState.Completed)
            update.CompletedOn = DateTime.UtcNow;

        using var db = await _session.GetDb();

        var rec = await db.SchlageLockDbUpdates
            .Where(e => e.Id == update.Id)
            .FirstOrDefaultAsync();

        if (rec != null)
        {
            rec.State = state;
            if (state == SchlageLockDbUpdateState.Skipped ||
                state == SchlageLockDbUpdateState.Completed)
                rec.CompletedOn = update.CompletedOn;

            await db.SaveChangesAsync();
        }
    }

    private async Task UpdateLoop()
    {
        do
        {
            try
            {
                // Read and zeroed in one step, so each clear is handled once even if ClearAsync
                // runs again meanwhile.
                var clearedId = Interlocked.Exchange(ref _clearedLockId, 0);
                if (clearedId != 0 && Active?.LockId == clearedId)
                {
                    _logger.LogInformation("Dropping the active database update of lockset {LockId} because its updates were cleared", clearedId);

                    Active = null;
                    if (ActiveContext!=null)
                        ActiveContext.CompletionTime = null;
                    ActiveContext = null;
                    Step = DatabaseUpdateStep.Idle;
                    // continue jumps to the while condition, so cancellation is still checked.
                    continue;
                }

                switch (Step)
                {
                    case DatabaseUpdateStep.Idle:
                        // An empty queue is polled every 100 ms.
                        if (_updateQueue.TryDequeue(out var update))
                        {
                            if (!_deviceContexts.TryGetValue(update.LockId,
                                out var deviceContext))
                            {
                                // The dequeued update is dropped here, not requeued, for example
                                // after ClearAsync removed its lock's context.
                                _logger.LogError("Failed to find update context for lockset {0}",
                                    update.LockId);
                                break;
                            }

                            Active = update;
                            ActiveContext = deviceContext;

                            Step = DatabaseUpdateStep.Send;
                        }
                        else await Task.Delay(100);
                        break;

                    case DatabaseUpdateStep.Send:
                        // With the gateway offline, the status is reported once per update through
                        // OfflineNotified, then the update is requeued. Later passes only sleep
                        // one second before requeuing, so the queue keeps cycling without flooding
                        // the web server.
                        if (!_session.isWebSocketOpen)
                        {
                            if (!Active.OfflineNotified)
                                await NotifyStatus($"{Active.LockId}:{Active.Id}",
                                    GatewayDisconnectedWaitReason, 0);
                            else
                                await Task.Delay(1000);

                            Active.OfflineNotified = true;
                            Reset(true);
                            break;
                        }

                        // The same once-only pattern for a lock that is offline, but this message
                        // is flagged as an error.
                        if (!ActiveContext.IsOnline())
                        {
                            if (!Active.OfflineNotified)
                                await NotifyStatus($"{Active.LockId}:{Active.Id}",
                                    "Lockset Is Not Connected", 0, true);
                            else
                                await Task.Delay(1000);

                            Active.OfflineNotified = true;
                            Reset(true);
                            break;
                        }

                        _sendWaitReason = null;

                        // On refusal the message uses _sendWaitReason when it is set; only the
                        // generic retry message is flagged as an error.
                        if (await SendDatabaseUpdate(Active))
                            Step = DatabaseUpdateStep.Wait;
                        else
                        {
                            await NotifyStatus($"{Active.LockId}:{Active.Id}",
                                _sendWaitReason ?? "Failed To Send Database, Retrying.", 0,
                                _sendWaitReason == null);

                            await Task.Delay(1000);
                            Reset(true);
                            break;
                        }

                        _logger.LogDebug("Sending Database of {0} to {1}",
                            Active.CreatedOn, Active.LockId);
                        break;

                    case DatabaseUpdateStep.Wait:

                        // While the gateway status is not Complete, progress is polled; once it is
                        // Complete, control drops to the confirmation checks below.
                        if (ActiveContext.Status != DbDownloadStatus.Complete)
                        {
                            // A lock going offline during the wait puts the update back in the
                            // queue as Suspended, so SendDatabaseUpdate resumes it without a new
                            // PUT.
                            if (!ActiveContext.IsOnline())
                            {
                                _logger.LogWarning("Database update to {LinkId} suspended, " +
                                    "waiting for resumption.", ActiveContext.LinkId);

                                if (_session.isWebSocketOpen)
                                    await NotifyStatus($"{Active.LockId}:{Active.Id}",
                                        $"Database Update Suspended", 0, true);
                                else
                                    await NotifyStatus($"{Active.LockId}:{Active.Id}",
                                        GatewayDisconnectedWaitReason, 0);

                                _updateQueue.Enqueue(Active);

                                await UpdateDatabaseState(Active, SchlageLockDbUpdateState.Suspended);

                                Active = default;
                                ActiveContext.CompletionTime = default;
                                ActiveContext = default;
                                Step = DatabaseUpdateStep.Idle;
                                break;
                            }

                            // Progress is kept from before Refresh so any increase can restart the
                            // confirmation timeout.
                            int downloadProcess = ActiveContext.DownloadPercent;
                            int completedProcess = ActiveContext.ProcessPercent;

                            await ActiveContext.Refresh();

                            _logger.LogDebug("Database update to {LinkId} is {Status} " +
                                "with Download={DownloadPercent}% Process={ProcessPercent}%",
                                ActiveContext.LinkId, ActiveContext.Status,
                                ActiveContext.DownloadPercent, ActiveContext.ProcessPercent);

                            // Example: Download goes from 40 to 55, so CompletionTime moves to now
                            // and the one-minute confirmation window starts again.
                            if (ActiveContext.DownloadPercent > downloadProcess ||
                                ActiveContext.ProcessPercent > completedProcess)
                                // Reset if progress is made
                                ActiveContext.CompletionTime = DateTime.UtcNow;

                            switch (ActiveContext.Status)
                            {
                                case DbDownloadStatus.Empty:
                                    await NotifyStatus($"{Active.LockId}:{Active.Id}",
                                        $"Sending Database To Lockset" +
                                        $" ({ActiveContext.DownloadPercent}% Sent)",
                                        ActiveContext.DownloadPercent);
                                    break;
                                case DbDownloadStatus.InProgress:
                                    if (ActiveContext.DownloadPercent < 100)
                                    {
                                        await NotifyStatus($"{Active.LockId}:{Active.Id}",
                                            $"Sending Database To Lockset" +
                                            $" ({ActiveContext.DownloadPercent}% Sent)",
                                            ActiveContext.DownloadPercent);
                                    }
                                    else await NotifyStatus($"{Active.LockId}:{Active.Id}",
                                            $"Lockset Processing Database Changes" +
                                            $" ({ActiveContext.ProcessPercent}% Complete)",
                                            ActiveContext.ProcessPercent);

                                    break;
                                // Failed goes back to the queue through Reset to be sent again
                                // from the start.
                                case DbDownloadStatus.Failed:
                                    _logger.LogError("Database update to {LinkId} failed. " +
                                        "Requeuing update", ActiveContext.LinkId);
                                    await NotifyStatus($"{Active.LockId}:{Active.Id}",
                                        "Failed To Send Database, Retrying", 0, true);
                                    Reset(true);
                                    break;
                                // Cancelled ends the cycle without requeuing the update or
                                // changing its row.
                                case DbDownloadStatus.Cancelled:
                                    _logger.LogError("Database update to {LinkId} cancelled.", ActiveContext.LinkId);
                                    await NotifyStatus($"{Active.LockId}:{Active.Id}",
                                        "Database Update Cancelled", 0, true);
                                    Step = DatabaseUpdateStep.Idle;
                                    break;
                                // Complete only reports; confirmation is still decided by the
                                // audit check below.
                                case DbDownloadStatus.Complete:
                                    _logger.LogInformation("Database update to {LinkId} complete, " +
                                        "awaiting confirmation", ActiveContext.LinkId);
                                    await NotifyStatus($"{Active.LockId}:{Active.Id}",
                                        "Awaiting Update Confirmation", 100);
                                    break;
                                case DbDownloadStatus.Suspended:
                                    _logger.LogWarning("Database update to {LinkId} suspended, " +
                                        "waiting for resumption.", ActiveContext.LinkId);
                                    await NotifyStatus($"{Active.LockId}:{Active.Id}",
                                        $"Database Update Suspended", 0, true);

                                    await UpdateDatabaseState(Active, SchlageLockDbUpdateState.Suspended);

                                    Reset(true);
                                    break;
                            }

                            // Failed, Cancelled and Suspended leave Step at Idle, so the
                            // confirmation logic is skipped for an update that was just released.
                            if (Step == DatabaseUpdateStep.Idle)
                                break;
                        }

                        // The first pass into confirmation starts the one-minute timer if progress
                        // has not already set it.
                        if (ActiveContext.CompletionTime == null)
                            ActiveContext.CompletionTime = DateTime.UtcNow;

                        // Success needs the DBUpdateComplete audit, not just Complete status from
                        // the gateway. Otherwise the pass waits up to one second, waking early
                        // when the audit arrives.
                        if (ActiveContext.OnDbCompleted.Task.IsCompleted)
                        {
                            _logger.LogInformation("Successfully updated database on " + Active.LockId);
                            await NotifyStatus($"{Active.LockId}:{Active.Id}",
                                "Lockset Database Updated", 100, false, true);

                            await UpdateDatabaseState(Active,
                                SchlageLockDbUpdateState.Completed);

                            // May report the whole gateway as confirmed once no lock's newest
                            // update is Skipped.
                            await NotifyGatewayIfClearAsync();

                            Reset();
                        }
                        else if (ActiveContext.CompletionTime.Value.AddMinutes(1) < DateTime.UtcNow ||
                            !ActiveContext.IsOnline())
                        {
                            if (!ActiveContext.IsOnline())
                                _logger.LogWarning("Database update to {LinkId} disconnected while waiting for a DbUpdateComplete audit",
                                    ActiveContext.LinkId);
                            else
                                _logger.LogWarning("Database update to {LinkId} timed out " +
                                    "after 1 minute waiting for a DbUpdateComplete audit. Download={DownloadPercent}% Process={ProcessPercent}%",
                                    ActiveContext.LinkId, ActiveContext.DownloadPercent, ActiveContext.ProcessPercent);

                            await NotifyStatus($"{Active.LockId}:{Active.Id}",
                                "Database Sent - Confirmation Not Received", 100, true);

                            // Example: the last progress is at time t and no audit has come by t +
                            // 61 s, so the row is marked Skipped. If the audit arrives later,
                            // ReconcileLateAuditAsync turns it into Completed.
                            await UpdateDatabaseState(Active,
                                SchlageLockDbUpdateState.Skipped);

                            Reset();
                        }
                        else await Task.WhenAny(ActiveContext.OnDbCompleted.Task,
                            Task.Delay(1000));

                        break;
                }
            }
            catch (Exception ex)
            {
                // Any exception in a pass is logged, then the loop sleeps one second and carries
                // on with the same Step.
                _logger.LogError(ex, "Exception occurred during Engage DB update on {0}", Active?.LockId);
                _logger.LogError(ex.StackTrace);
                await Task.Delay(1000);
            }

        } while (!_cts.IsCancellationRequested);
    }

    private async Task NotifyStatus(string deviceId, string message, int percent,
        bool isError = false, bool isComplete = false)
    {
        try
        {
            // deviceId is lockId:updateId for lock messages and the gateway MAC for the gateway
            // summary. Failures never stop the update flow, and a call that takes over ten seconds
            // is given up on while its task keeps running unobserved.
            Task notify = (_session.WebServer ?? throw new 
                InvalidOperationException("The web server is not connected")).
                DatabaseUpdateStatus(_session.GetTenantId(), _session.CustomerId,
                _session.PartitionId, deviceId, message, percent, isError, isComplete);

            if (await Task.WhenAny(notify, Task.Delay(StatusMessageTimeout)) != notify)
                throw new TimeoutException($"No answer within {StatusMessageTimeout.TotalSeconds} seconds");

            await notify;

            if (_statusLinkDown)
            {
                _statusLinkDown = false;
                _logger.LogInformation("Database update status messages reach the web server again");
            }
        }
        catch (Exception ex)
        {
            if (!_statusLinkDown)
            {
                _statusLinkDown = true;
                _logger.LogWarning("Database update status messages cannot reach the web server; updates continue without them: {Message}", ex.Message);
            }
        }
    }

    /// <summary>
    /// Exceptions are caught here so a malformed audit does not propagate back into the session's
    /// OnAudit call.
    /// </summary>
    private void _session_OnAudit(object sender, OnAuditEventArgs e)
    {
        try
        {
            // The active lock is checked first; otherwise the first context with the same LinkId
            // is used, so audits for idle locks still clear their Busy flag.
            var database = ActiveContext is var active && active?.LinkId == e.Audit.LinkId ? active
                : _deviceContexts.Values.FirstOrDefault(context => context.LinkId == e.Audit.LinkId);

            if (database == null) return;

            switch (e.Audit.AuditType)
            {
                case EngageAuditType.DBUpdateComplete:
                    // TrySetResult returns true only for the first audit on this
                    // TaskCompletionSource, so a repeated audit does not reconcile twice.
                    bool firstReport = database.OnDbCompleted.TrySetResult();
                    database.Busy = false;

                    if (firstReport)
                        _ = ReconcileLateAuditAsync(database.LinkId);
                    break;
                // This audit only frees the lock for its next send.
                case EngageAuditType.LockConfigUpdated:
                    database.Busy = false;
                    break;
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to process audit {AuditType} for link {LinkId}",
                e.Audit?.AuditType, e.Audit?.LinkId);
        }
    }

    /// <summary>
    /// Marks the newest database update for a lockset as completed when its
    /// DBUpdateComplete audit arrives after the director finished waiting for it.
    /// </summary>
    private async Task ReconcileLateAuditAsync(string linkId)
    {
        try
        {
            using var db = await _session.GetDb();

            // Only the newest row for the lock with this LinkId is considered; older Skipped rows
            // are left as they are.
            var lastUpdate = await db.SchlageLockDbUpdates
                .Include(e => e.Lock)
                .Where(e => e.Lock.LinkId == linkId)
                .OrderByDescending(e => e.CreatedOn)
                .FirstOrDefaultAsync();

            if (lastUpdate?.State == SchlageLockDbUpdateState.Skipped)
            {
                lastUpdate.State = SchlageLockDbUpdateState.Completed;
                await db.SaveChangesAsync();

                await NotifyStatus($"{lastUpdate.LockId}:{lastUpdate.Id}",
                    "Database Update Confirmed", 100, false, true);
                await NotifyGatewayIfClearAsync();
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to reconcile late DBUpdateComplete audit for {LinkId}", linkId);
        }
    }

    /// <summary>
    /// Reports the gateway as confirmed once no lockset behind it has a newest
    /// database update that is still unconfirmed.
    /// </summary>
    private async Task NotifyGatewayIfClearAsync()
    {
        using var db = await _session.GetDb();

        var allUpdates = await db.SchlageLockDbUpdates
            .Include(e => e.Lock)
            .Where(e => e.Lock.ParentPanelId == _session.GatewayId)
            .ToListAsync();

        // The gateway counts as unconfirmed if any lock's newest row is Skipped. Example: lock A's
        // newest row is Completed and lock B's newest is Skipped, so no message is sent.
        bool stillUnconfirmed = allUpdates.GroupBy(e => e.LockId)
            .Any(g => g.OrderByDescending(e => e.CreatedOn).First().State ==
                SchlageLockDbUpdateState.Skipped);

        if (stillUnconfirmed) return;

        // The MAC, upper-cased, is the device id for the gateway-level message; no message is sent
        // when the gateway has no MAC stored.
        string gatewayMac = await db.SchlageGateways
            .Where(e => e.Id == _session.GatewayId)
            .Select(e => e.PanelMacAddress)
            .FirstOrDefaultAsync();

        if (!String.IsNullOrEmpty(gatewayMac))
            await NotifyStatus(gatewayMac.ToUpper(),
                "All Locksets Confirmed", 100);
    }
}
