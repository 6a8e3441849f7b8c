/*
 * Keeps an in-memory record, per tenant and partition, of whether panel configuration has changed,
 * and reports each change to SignalR client groups. MarkAsChanged and ClearChanges run one at a
 * time behind a static semaphore. Each one looks up or creates the ChangeState entry, writes the
 * partition's PendingChanges flag through a scoped tenant database, then notifies the customer,
 * partition and view-permission groups. When a partition has auto update enabled, its ChangeState
 * runs a repeating 30-second timer. The timer's start and tick events push the seconds remaining,
 * and its elapsed event regenerates byte tables for every panel in that partition whose DeletedOn
 * is unset. Timer events arrive on thread-pool threads and never take the semaphore.
 */
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ProtectorNet.CommonActors;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.RealTime;

namespace ProtectorNet.PanelChangeTracker;

public class PanelChangeTrackerV1 : IPanelChangeTracker
{
    #region Fields

    // To ensure thread safety
    private static readonly SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(1, 1);
    private readonly IHubContext<NotificationHub> _hubContext;
    private readonly ILogger<PanelChangeTrackerV1> _log;

    private readonly object _lockObj = new object();

    // Dictionary to hold changes by tenant and partition
    private readonly Dictionary<Guid, Dictionary<int, ChangeState>> changes = new();
    /// <summary>
    /// Each database operation creates its own scope from this factory and disposes it when done.
    /// </summary>
    private readonly IServiceScopeFactory _serviceScopeFactory;

    #endregion

    #region Construction

    public PanelChangeTrackerV1(ILogger<PanelChangeTrackerV1> log, IServiceScopeFactory serviceScopeFactory, IHubContext<NotificationHub> hubContext)
    {
        _log = log;
        _serviceScopeFactory = serviceScopeFactory;
        _hubContext = hubContext;
    }

    #endregion

    /// <summary>
    /// Marks a specific partition as having changes.
    /// </summary>
    public async Task MarkAsChanged(Guid tenantId, ITrackablePartition partition)
    {
        // The semaphore is static, so calls are serialized across every instance of the tracker,
        // not only this one, and it stays held through the database and hub calls below.
        await _semaphoreSlim.WaitAsync();

        try
        {
            _log.LogDebug("Received Change Notice for Tenant {0} and Partition {1}", tenantId, partition.Id);

            // Entries are created on the first mark and never removed, and clearing keeps the
            // entry and its timer for reuse.
            if (!changes.Keys.Contains(tenantId))
                changes[tenantId] = new Dictionary<int, ChangeState>();

            if (!changes[tenantId].Keys.Contains(partition.Id))
            {
                _log.LogDebug("Initialized new change tracker for Tenant {0} and Partition {1}", tenantId, partition.Id);
                // Handlers are attached only here, when the entry is created, so each ChangeState
                // has one subscription per event however often it is marked.
                changes[tenantId][partition.Id] = new ChangeState(partition, tenantId);
                changes[tenantId][partition.Id].TimerStarted += PanelChangeTrackerV1_TimerStarted;
                changes[tenantId][partition.Id].TimerStopped += PanelChangeTrackerV1_TimerStopped;
                changes[tenantId][partition.Id].TimerElapsed += PanelChangeTrackerV1_TimerElapsed;
                changes[tenantId][partition.Id].TimerTick += PanelChangeTrackerV1_TimerTick;
            }


            // Mark the partition as changed
            changes[tenantId][partition.Id].MarkAsChanged(partition);
            await UpdateTableData(tenantId, partition.CustomerId, partition.Id, true, true);

            // With auto update on, the notice carries the full countdown in seconds, so an
            // AutoUpdateTimer of 5 gives 300; otherwise the time argument is null.
            if (!partition.EnableAutoUpdate)
                await SendNotification(tenantId, partition.CustomerId, partition.Id, partition.Name, true);
            else
                await SendNotification(tenantId, partition.CustomerId, partition.Id, partition.Name, true, partition.AutoUpdateTimer * 60);
        }
        finally
        {
            _semaphoreSlim.Release();
        }
    }

    private void PanelChangeTrackerV1_TimerTick(object sender, EventArgs e)
    {
        var changeState = (ChangeState)sender;

        _log.LogDebug(
            "Automatic table update timer tick for Tenant {0} and Partition {1}. Time remaining {2}",
            changeState.TenantId, changeState.Partition.Id, changeState.TimeRemaining);

        async Task Go()
        {
            await SendNotification(changeState.TenantId, changeState.Partition.CustomerId,
                changeState.Partition.Id, changeState.Partition.Name, true, changeState.TimeRemaining);
        }

        // Task.Run starts the send without awaiting it, so the timer thread returns at once and a
        // failed send is not observed here.
        Task.Run(Go);
    }

    private void PanelChangeTrackerV1_TimerStopped(object sender, EventArgs e)
    {
        var changeState = (ChangeState)sender;

        _log.LogDebug(
            "Automatic table update timer stopped for Tenant {0} and Partition {1}",
            changeState.TenantId, changeState.Partition.Id);
    }

    private void PanelChangeTrackerV1_TimerStarted(object sender, EventArgs e)
    {
        var changeState = (ChangeState)sender;

        _log.LogDebug(
            "Automatic table update timer started for Tenant {0} and Partition {1}. Time remaining {2}",
            changeState.TenantId, changeState.Partition.Id, changeState.TimeRemaining);

        // The time sent is timeLimit minus whatever timerPos has accumulated, which equals the
        // full limit when the timer was stopped or has never run.
        async Task Go()
        {
            await SendNotification(changeState.TenantId, changeState.Partition.CustomerId,
                changeState.Partition.Id, changeState.Partition.Name, true, changeState.TimeRemaining);
        }

        Task.Run(Go);
    }

    /// <summary>
    /// Checks if a specific partition has changes.
    /// </summary>
    public async Task<bool> ChangesPending(Guid tenantId, int partitionId)
    {
        await _semaphoreSlim.WaitAsync();

        try
        {
            // An unknown tenant or partition reports false rather than throwing.
            if (!changes.Keys.Contains(tenantId) || !changes[tenantId].Keys.Contains(partitionId))
                return false;
            return changes[tenantId][partitionId].ChangesPending;
        }
        finally
        {
            _semaphoreSlim.Release();
        }
    }


    /// <summary>
    /// Clears changes for a specific partition.
    /// </summary>
    public async Task ClearChanges(Guid tenantId, int customerId, int partitionId)
    {
        await _semaphoreSlim.WaitAsync();

        try
        {
            // Clearing a partition that was never marked does nothing: there is no database write
            // and no notification.
            if (changes.Keys.Contains(tenantId) && changes[tenantId].Keys.Contains(partitionId))
            {
                _log.LogInformation("Clearing pending changes for Tenant {0} and Partition {1}", tenantId, partitionId);
                changes[tenantId][partitionId].ClearChanges();
                // Passing autoSave as true persists PendingChanges = false to the partition row.
                await UpdateTableData(tenantId, customerId, partitionId, false, true);
                // The name and the time are sent as null, with the pending flag false.
                await SendNotification(tenantId, customerId, partitionId, null, false);
            }
        }
        finally
        {
            _semaphoreSlim.Release();
        }
    }


    /// <summary>
    /// Loads the partition row by id in a new scope and sets PendingChanges, saving only when
    /// autoSave is true; a missing row is skipped without error.
    /// </summary>
    private async Task UpdateTableData(Guid tenantId, int customerId, int partitionId, bool changesPending, bool autoSave)
    {
        _log.LogDebug("Updating changed database entry for Tenant {0} and Partition {1} with value {2}", tenantId, partitionId, changesPending);

        using var scope = _serviceScopeFactory.CreateScope();
        var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
        using var db = await dbLocator.LocateDatabase(tenantId);
        var partition = await db.Partitions.Where(a => a.Id == partitionId).FirstOrDefaultAsync();
        if (partition != null)
        {
            partition.PendingChanges = changesPending;
            if (autoSave)
                await db.SaveChangesAsync();
        }
    }

    private async Task SendNotification(Guid tenantId, int customerId, int partitionId, string partitionName, bool changesPending, double? timetoUpdate = null)
    {
        // Group names are prefixed by tenant, so tenant T and customer 7 give
        // tenant::T::customer::7, and the third group appends the string form of the ViewPartition
        // permission to the partition group name.
        var tenantPrefix = "tenant::" + tenantId.ToString() + "::";

        // Clients in any of the three groups receive changesPending with the partition id, the
        // name, the pending flag and the optional seconds left.
        await _hubContext.Clients.Groups(
            tenantPrefix + "customer::" + customerId.ToString(),
            tenantPrefix + "partition::" + partitionId.ToString(),
            tenantPrefix + "partition::" + partitionId.ToString() + "::" + Db.Permissions.View_Partitions.ToString()
            ).SendAsync("changesPending", partitionId, partitionName, changesPending, timetoUpdate);
    }

    /// <summary>
    /// The handler is async void because it is an event handler, and nothing awaits it, so the
    /// try/catch is what keeps failures from escaping.
    /// </summary>
    private async void PanelChangeTrackerV1_TimerElapsed(object sender, EventArgs e)
    {
        var changeState = (ChangeState)sender;

        _log.LogInformation(
            "Automatic table update timer elapsed for Tenant {0} and Partition {1}",
            changeState.TenantId, changeState.Partition.Id);

        try
        {
            using var scope = _serviceScopeFactory.CreateScope();
            var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
            using var db = await dbLocator.LocateDatabase(changeState.TenantId);
            var director = scope.ServiceProvider.GetRequiredService<ProtectorNet.ByteTable.IByteTableDirector>();
            // Site is loaded eagerly with each panel, and panels with DeletedOn set are left out.
            var panels = await db.Panels.Include(e => e.Site).Where(a => a.DeletedOn == null && a.PartitionId == changeState.Partition.Id).ToArrayAsync();
            await director.GenerateTablesForPanel(changeState.TenantId, true, false, panels);
        }
        catch (Exception exception)
        {
            _log.LogError("PanelChangeTracker_TimerElapsed threw exception: " + exception.Message);
        }

    }

    /// <summary>
    /// Holds the pending flag for one partition plus an optional countdown, raising events instead
    /// of calling the tracker. It is touched both under the tracker's semaphore and from timer
    /// threads.
    /// </summary>
    class ChangeState
    {
        public event EventHandler? TimerStarted;
        public event EventHandler? TimerStopped;
        public event EventHandler? TimerElapsed;
        public event EventHandler? TimerTick;

        private readonly System.Threading.Timer? timer;
        /// <summary>
        /// Fixed at construction from EnableAutoUpdate, so a later change to that flag on the
        /// partition neither creates nor removes the timer.
        /// </summary>
        private readonly bool timerEnabled;
        private int timeLimit;
        /// <summary>
        /// Seconds counted so far, in steps of TimerAccuracy, reset to 0 whenever the timer stops.
        /// </summary>
        private double timerPos;

        private const int TimerAccuracy = 30; // seconds

        public ChangeState(ITrackablePartition partition, Guid tenantId, bool changesPending = false)
        {
            Partition = partition;
            TenantId = tenantId;
            ChangesPending = changesPending;
            if (partition.EnableAutoUpdate)
            {
                // This Timer constructor leaves the timer dormant until StartTimer calls Change.
                timer = new System.Threading.Timer(OnTimerElapsed);
                timerEnabled = true;
                timeLimit = partition.AutoUpdateTimer * 60;
            }
        }

        public ITrackablePartition Partition { get; private set; }

        public Guid TenantId { get; }

        /// <summary>
        /// With a limit of 300 and two ticks, this gives 300 - 60 = 240.
        /// </summary>
        public double TimeRemaining => timeLimit - timerPos;

        public bool ChangesPending { get; private set; }

        public void MarkAsChanged(ITrackablePartition partition)
        {
            ChangesPending = true;
            StartTimer(partition);
        }

        public void ClearChanges()
        {
            ChangesPending = false;
            StopTimer();
        }

        private void OnTimerElapsed(object? stateInfo)
        {
            try
            {
                if (!timerEnabled)
                {
                    StopTimer();
                    return;
                }

                // Increment the current position
                timerPos += TimerAccuracy;

                // The tick fires before the limit check, so on the last tick TimeRemaining is
                // still 0 for any handler that reads it synchronously.
                TimerTick?.Invoke(this, new EventArgs());

                // Check if the timer has reached or exceeded the specified time period
                if (timerPos >= timeLimit)
                {
                    // Stop the timer
                    timerPos = 0;
                    // StopTimer also raises TimerStopped, so a countdown that reaches its limit
                    // reports stopped before elapsed.
                    StopTimer();

                    // With an AutoUpdateTimer of 5 the limit is 300 seconds, and the tenth tick
                    // brings timerPos to 300, which resets the count, stops the timer and raises
                    // this event once.
                    TimerElapsed?.Invoke(this, new EventArgs());

                }
            }
            catch (Exception)
            {
            }
        }

        private void StopTimer()
        {
            if (timer == null)
                return;

            timerPos = 0;
            // Stop the timer by disabling it
            timer.Change(Timeout.Infinite, Timeout.Infinite);
            // Raised on every stop, including a clear of an entry whose timer was not running.
            TimerStopped?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Change restarts the 30-second period from now, so repeated marks push the next tick
        /// back; timerPos is not reset here, so counted seconds carry over until the timer stops.
        /// </summary>
        private void StartTimer(ITrackablePartition partition)
        {
            // Entries without auto update only flip ChangesPending.
            if (!timerEnabled)
                return;

            // Replaces the stored partition so that later events use its current name, customer
            // and timer length.
            Partition = partition;

            // Update the time limit
            timeLimit = partition.AutoUpdateTimer * 60;

            // Start the timer without an overdue time
            timer!.Change(TimerAccuracy * 1000, TimerAccuracy * 1000);
            TimerStarted?.Invoke(this, new EventArgs());
        }
    }
}
