/*
 * Bridges the access control server and the hub's Evo lockset API for each tenant. StartAsync must
 * run first, because it stores the SignalR client and binds the hub messages that every inbound
 * path depends on. Inbound messages are either handled inline or handed to the scoped work queue
 * so the receive loop returns quickly. Per-tenant EvoUpdate entries in _evoUpdating are guarded by
 * locking the entry itself. They allow at most one status refresh and one lockset update per
 * tenant, and remember a later update request as pending. Outgoing calls go through IKabaServer:
 * status reads feed the status tracker, configuration pushes carry the site's IANA time zone,
 * pulses go out in batches, and SetSchedule turns manual-access time spans into merged lock
 * schedules.
 */
using System.Collections.Concurrent;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Controllers.Gen1.Status;
using ProtectorNet.Controllers.Gen1.Status.Enums;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Database.SQL;
using ProtectorNet.Health.Abstract;
using ProtectorNet.Kaba;
using ProtectorNet.Kaba.DTO.Devices;
using ProtectorNet.Kaba.DTO.Events;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.NCE;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.StatusManager.Abstract.Enums;
using ProtectorNet.Utilities.Queueing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ProtectorNet.Kaba.DTO.Permissions;
using ProtectorNet.Licensing;
using ProtectorNet.Lang;
using ProtectorNet.Notifications.Helpers;
using ProtectorNet.Obsidian.Features;
using ProtectorNet.RealTime;
using ProtectorNet.Reports;
using ProtectorNet.Utilities;

namespace ProtectorNet.Obsidian.Kaba
{
    public partial class KabaEventServer : IKabaEventServer, IObsidianFeature
    {
        /// <summary>
        /// Null until StartAsync assigns it, so SubscribeToPermissionEvents can only work after the
        /// feature has started.
        /// </summary>
        private ObsidianSignalRClientV2 _signalRClient;
        private ILogger<KabaEventServer> _logger;
        private IKabaServer _kabaServer;
        private IKabaHandler _kabaHandler;
        private readonly ITenantDatabaseLocator _databaseLocator;
        private readonly IMultiTenantConfigurationManager _multiTenantConfigManager;
        private readonly IStatusTracker _statusTracker;
        private readonly IDeviceFeatureCache _featureCache;
        private readonly ITimeProvider _timeProvider;
        private readonly IDatabaseOperations _dbOperations;
        private readonly INotificationProcessor _notificationProcessor;
        private readonly IRealtimeNotificationReporter _realtimeNotificationReporter;
        private readonly IHealthSettingsManager _healthSettingsManager;
        private readonly IServiceScopeFactory _serviceScopeFactory;
        private readonly ObsidianConfig _config;
        private readonly EvoSaffirePermissionTracker _permissionTracker;
        private readonly IScopedWorkQueue _workQueue;
        /// <summary>
        /// One entry per tenant, created on first use by GetOrAdd and never removed here. Both the
        /// refresh flags and the update flag live on the same entry, and each check-and-set happens
        /// inside lock on that entry so two callers cannot both claim the same job.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, EvoUpdate> _evoUpdating;

        public VendorFeatureFlags? FeatureFlag => null;

        public string Name => "Kaba Events";

        public KabaEventServer(ILogger<KabaEventServer> logger, IKabaServer kabaServer,
            IKabaHandler kabaHandler, ITenantDatabaseLocator databaseLocator,
            IStatusTracker statusTracker, IDeviceFeatureCache deviceFeatureCache,
            ITimeProvider timeProvider, IDatabaseOperations dbOperations, INotificationProcessor notificationProcessor,
            IRealtimeNotificationReporter realtimeNotificationReporter,
            IMultiTenantConfigurationManager multiTenantConfigManager, IHealthSettingsManager healthSettingsManager,
            IServiceScopeFactory serviceScopeFactory, ObsidianConfig config, EvoSaffirePermissionTracker permissionTracker, IScopedWorkQueue workQueue)
        {
            _logger = logger;
            _kabaServer = kabaServer;
            _kabaHandler = kabaHandler;
            _databaseLocator = databaseLocator;

            _evoUpdating = new ConcurrentDictionary<Guid, EvoUpdate>();
            _statusTracker = statusTracker;
            _featureCache = deviceFeatureCache;
            _timeProvider = timeProvider;
            _dbOperations = dbOperations;
            _notificationProcessor = notificationProcessor;
            _realtimeNotificationReporter = realtimeNotificationReporter;
            _multiTenantConfigManager = multiTenantConfigManager;
            _healthSettingsManager = healthSettingsManager;
            _serviceScopeFactory = serviceScopeFactory;
            _config = config;
            _permissionTracker = permissionTracker;
            _workQueue = workQueue;
        }

        public Task StartAsync(ObsidianSignalRClientV2 signalRClient, CancellationToken ct)
        {
            _signalRClient = signalRClient;

            // Each registration binds a hub method name to a handler with matching argument types.
            // If the hub sends a different argument list, the handler is not invoked.
            _signalRClient.Connection.On<Guid, KabaEventDescription, bool>("KabaEvent", (tenantId, eventMsg, _) => HandleObsidianEventMessage(tenantId, eventMsg));
            _signalRClient.Connection.On<Guid>("AllowKaba", AllowKabaMessage);
            _signalRClient.Connection.On<Guid, KabaUpdateEvent>("KabaUpdate", HandleObsidianUpdateMessage);
            _signalRClient.Connection.On<Guid, KabaPermissionEvent>("KabaPermissionEvent", ObsidianPermissionEventMessage);

            return Task.CompletedTask;

        }

        public Task StopAsync(CancellationToken ct) => Task.CompletedTask;

        public Task OnDisconnection() => Task.CompletedTask;

        public bool CheckIfTimezoneIsBlock(UserTimeZone userTimeZone)
        {
            // Only manual-access spans become schedules, and spans sharing a start and stop time
            // merge into one schedule. A timezone open 08:00-17:00 on every weekday therefore
            // yields a single schedule.
            List<KabaSchedule> schedules = SetSchedule(userTimeZone);

            //if any time frame other the 00:00 - 23:59, this timezone need to be applied to all locksets
            return schedules.Count < 2;
        }

        /// <summary>
        /// Returns null when the API call fails or returns no device, and leaves the status tracker
        /// untouched in that case.
        /// </summary>
        public async Task<KabaDevice?> GetDeviceStatus(Guid tenantId, EvoSaffireLockset door)
        {
            var result = await _kabaServer.GetAccessDevice(tenantId, door.KabaEvoDeviceId);
            if (!result.IsSuccess) return null;
            var device = result.ResponseObject;
            if (device == null) return null;

            // The panel status entity is created on demand from the lockset's parent panel, so the
            // parent panel must be loaded on the door passed in.
            var panelStatus = _statusTracker.GetOrAdd(tenantId, StatusEntityCategory.Panel, door.ParentPanel.Id, e => new PanelStatusEntity(tenantId,
                    (uint)door.ParentPanel.Id, door.ParentPanel.PanelMacAddress, PanelEntityType.EvoSaffire, door.ParentPanel.PartitionId, door.ParentPanel.SiteId,
                    _timeProvider, _featureCache, _healthSettingsManager));

            // The cast yields null if the existing child is not a DoorStatusEntity, and the state
            // updates below are then skipped.
            var deviceStatus = panelStatus.GetOrAddChild(_statusTracker, StatusEntityCategory.Door,
                door.Id, DoorEntityType.EvoSaffire.ToString()) as DoorStatusEntity;

            if (deviceStatus != null && device.Status != null)
            {
                // A null Connected value is reported as offline, because only an explicit true
                // maps to Online.
                deviceStatus.UpdateState("Connection", device.Status.Connected == true ? ConnectionStatus.Online : ConnectionStatus.Offline);
                deviceStatus.UpdateState("Lock", DoorLockState.Unlocked);
                deviceStatus.UpdateState("TimeZone", DoorTimeZoneMode.Free);
                deviceStatus.UpdateState("WifiLevel", device.Status.WifiRssiLevel);
                SetBatteryStatus(deviceStatus, device.Status.BatteryLevel);
            }

            return device;
        }

        public EvoRefreshProgress StartRefreshAllDoorStatuses(Guid tenantId, IAdminSession session)
        {
            // The entry is shared with the update flow, but this method only touches the Refresh
            // fields.
            EvoUpdate state = _evoUpdating.GetOrAdd(tenantId, _ => new EvoUpdate());

            lock (state)
            {
                // A second request while a refresh runs starts nothing. The caller just gets the
                // current progress.
                if (state.Refreshing)
                {
                    return Snapshot(state);
                }

                state.Refreshing = true;
                // Counters are reset inside the lock so a poller never sees the previous run's
                // totals next to Refreshing = true.
                state.RefreshCompleted = 0;
                state.RefreshTotal = 0;
                state.RefreshCurrentName = null;
                state.RefreshCts = new CancellationTokenSource();
            }

            // Safe to dereference: the token source was assigned just above, under the lock,
            // before Refreshing became visible as true.
            CancellationToken token = state.RefreshCts!.Token;
            // Fire-and-forget: the caller gets a snapshot right away, typically Refreshing = true
            // with 0 of 0 completed. The token is not given to Task.Run, so a cancel issued
            // before the task starts still lets it run and observe the cancellation itself.
            _ = Task.Run(() => RunRefreshAllDoorStatuses(tenantId, session, state, token));

            return Snapshot(state);
        }

        public EvoRefreshProgress GetRefreshState(Guid tenantId)
        {
            // An unknown tenant gets a default progress object rather than an error.
            return _evoUpdating.TryGetValue(tenantId, out EvoUpdate? state) ? Snapshot(state) : new EvoRefreshProgress();
        }

        public void CancelRefreshAllDoorStatuses(Guid tenantId)
        {
            // Cancels only a running refresh. For an unknown tenant, or when no refresh is
            // running, the call does nothing.
            if (_evoUpdating.TryGetValue(tenantId, out EvoUpdate? state) && state.Refreshing)
            {
                state.RefreshCts?.Cancel();
            }
        }

        /// <summary>
        /// Copies the fields into a new DTO, so callers hold a value that later progress changes do
        /// not alter.
        /// </summary>
        private static EvoRefreshProgress Snapshot(EvoUpdate state) =>
            new EvoRefreshProgress
            {
                Refreshing = state.Refreshing,
                Total = state.RefreshTotal,
                Completed = state.RefreshCompleted,
                CurrentName = state.RefreshCurrentName
            };

        /// <summary>
        /// Pushes the current counters and name to real-time listeners. Callers set isComplete or
        /// cancelled to mark the final message.
        /// </summary>
        private async Task NotifyRefreshProgress(Guid tenantId, EvoUpdate state, bool isComplete = false, bool cancelled = false)
        {
            await _realtimeNotificationReporter.EvoStatusRefreshProgress(
                tenantId,
                state.RefreshCompleted,
                state.RefreshTotal,
                state.RefreshCurrentName,
                isComplete,
                cancelled
            );
        }

        public async Task<KabaAPIResponse<bool>> SendDeviceConfiguration(Guid tenantId, EvoSaffireLockset door, string siteTimeZone)
        {
            // The site stores a standard time zone name, which is resolved to a TimeZoneInfo and
            // then converted to the IANA id the lock expects.
            TimeZoneInfo timeZone = SystemTimeZoneHelper.FindTimeZoneByStandardName(siteTimeZone);
            var update = new KabaDeviceConfigurationUpdate
            {
                Name = door.Name,
                Configuration = new KabaDeviceConfigurationAttributes
                {
                    // Iana id for Evo
                    TimeZone = SystemTimeZoneHelper.ToDeviceIanaId(timeZone, false),
                    KeyCodeEnabled = door.KeyCodeEnabled,
                    OneTouchRelock = door.OneTouchRelock,
                    Volume = door.Volume,
                    AutoRelock = new KabaDeviceAutoRelock
                    {
                        AutoRelockEnabled = door.AutoRelockEnabled,
                        AutoRelockTime = door.AutoRelockTime
                    }
                }
            };

            // The whole configuration block is sent each time, so the lock's name, key code,
            // relock and volume settings are re-sent along with the time zone.
            return await _kabaServer.UpdateDevice(tenantId, update, door.KabaEvoDeviceId);
        }

        public void QueueSiteTimeZone(Guid tenantId, int siteId)
        {
            // The work item key holds the tenant but not the site id. The lambda ignores the
            // service provider and passes the queue's cancellation token through.
            _workQueue.Enqueue(new ScopedWorkItem(
                $"tenant:{tenantId}:evo-site-timezone",
                "EvoSiteTimeZone",
                (sp, ct) => SendSiteTimeZone(tenantId, siteId, ct),
                WorkPriority.High,
                null));
        }

        private async Task SendSiteTimeZone(Guid tenantId, int siteId, CancellationToken ct)
        {
            await using MainDatabaseContext db = await _databaseLocator.LocateDatabase(tenantId);
            // A soft-deleted or missing site ends the job silently, with no log entry.
            Site? site = await db.Sites.FilterSoftDeleted().Where(e => e.Id == siteId).FirstOrDefaultAsync(ct);
            if (site == null)
            {
                return;
            }

            // Only locksets whose parent panel is in this site and not deleted are included.
            List<EvoSaffireLockset> locksets = await db.EvoSaffireLocksets.FilterSoftDeleted()
                .Where(e => e.ParentPanel.SiteId == siteId && e.ParentPanel.DeletedOn == null).ToListAsync(ct);
            var failed = 0;

            // At most four configuration calls run at once. Cancelling ct stops new iterations and
            // throws out of this method, so the summary below is then not logged.
            await Parallel.ForEachAsync(locksets, new ParallelOptions { MaxDegreeOfParallelism = 4, CancellationToken = ct },
                async (door, _) =>
                {
                    // Each door's failure is caught here so one bad lockset does not abort the
                    // rest of the site.
                    try
                    {
                        KabaAPIResponse<bool> response = await SendDeviceConfiguration(tenantId, door, site.TimeZone);
                        if (!response.IsSuccess)
                        {
                            // Interlocked is needed because the lambdas run concurrently and share
                            // the failed counter.
                            Interlocked.Increment(ref failed);
                            _logger.LogWarning("EvoSaffire: Failed to send time zone {timeZone} to lockset {door}: {error}",
                                site.TimeZone, door.Name, response.ErrorMessage);
                        }
                    }
                    catch (Exception ex)
                    {
                        Interlocked.Increment(ref failed);
                        _logger.LogError(ex, "EvoSaffire: Failed to send time zone {timeZone} to lockset {door}",
                            site.TimeZone, door.Name);
                    }
                });

            // The sent count is derived, not counted: 10 locksets with 2 failures logs 8 sent, 2
            // failed.
            _logger.LogInformation("EvoSaffire: Sent time zone {timeZone} of site {site} to {sent} locksets, {failed} failed",
                site.TimeZone, site.Name, locksets.Count - failed, failed);
        }

        /// <summary>
        /// Only claims the tenant's update flag and does not run an update. Once it succeeds,
        /// CommandUpdateKabaEvoDoors treats an update as running and stores its session as pending.
        /// </summary>
        public KabaAPIResponse<bool> TryBeginEvoUpdate(Guid tenantId)
        {
            var response = new KabaAPIResponse<bool> { IsSuccess = false };

            EvoUpdate state = _evoUpdating.GetOrAdd(tenantId, _ => new EvoUpdate());
            lock (state)
            {
                if (state.Updating)
                {
                    response.ErrorMessage = Validation.UpdatingCurrently;
                    return response;
                }

                state.Updating = true;
            }

            response.IsSuccess = true;
            return response;
        }

        /// <summary>
        /// When a cache dictionary is passed, results are memoized per timezone id and the same
        /// list instance is returned on later calls. Changes a caller makes to it are therefore
        /// seen by every later lookup.
        /// </summary>
        private List<KabaSchedule> SetSchedule(UserTimeZone userTimeZone, Dictionary<int, List<KabaSchedule>>? existingSchedules = null)
        {
            if (existingSchedules != null)
            {
                if (existingSchedules.ContainsKey(userTimeZone.Id))
                {
                    return existingSchedules[userTimeZone.Id];
                }
            }

            var schedules = new List<KabaSchedule>();

            //foreach timespan in timezone
            foreach (UserTimeSpan timeSpan in userTimeZone.TimeSpans)
            {
                if (timeSpan.TimeSpanState == UserTimeZoneMode.Allowed)
                {
                    //use HH:mm because Confidence needs that format
                    string startTime = timeSpan.StartTime.ToString("HH:mm");
                    string stopTime = timeSpan.StopTime.ToString("HH:mm");
                    //day initial in capital letters because Confidence want it like that
                    string dayOFWk = timeSpan.DayOfWeek.ToString().Substring(0, 2).ToUpper();

                    //if there is already a schedule with the same stop and start that can be reused
                    KabaSchedule? existing = schedules.Where(e => e.EndTime == stopTime && e.StartTime == startTime).FirstOrDefault();

                    //if there is already a schedule on the same timezone with the same stop and start we only add the day of week to the existing schedule
                    if (existing != null)
                    {
                        if (!existing.DaysOfWeek.Contains(dayOFWk))
                        {
                            existing.DaysOfWeek.Add(dayOFWk);
                        }
                    }
                    //else we create a new schedule
                    else
                    {
                        var schedule = new KabaSchedule
                        {
                            DaysOfWeek = new List<string> { dayOFWk },
                            StartTime = startTime,
                            EndTime = stopTime,
                            UserTimeZoneId = userTimeZone.Id,
                            LastUpdated = userTimeZone.LastUpdated
                        };
                        schedules.Add(schedule);
                    }
                }
            }

            // The ContainsKey check above keeps this Add from hitting a duplicate key when the
            // same cache is used from one thread.
            existingSchedules?.Add(userTimeZone.Id, schedules);
            return schedules;
        }

        public async Task CommandUpdateKabaEvoDoors(Guid tenantId, IAdminSession session)
        {
            await using MainDatabaseContext db = await _databaseLocator.LocateDatabase(tenantId);
            // A missing database or customer is raised as an exception, while a customer without
            // Evo enabled just returns.
            if (db == null) throw new Exception(Validation.DbNotFound);
            Customer? customer = await db.Customers.FirstOrDefaultAsync();
            if (customer == null) throw new Exception(Validation.CustomerNotFound);

            if (!customer.AllowKabaEvo)
            {
                return;
            }

            _logger.LogInformation("EvoSaffire: Starting lockset update.");

            // The update flag lives on the same per-tenant entry that the refresh uses, locked the
            // same way.
            EvoUpdate state = _evoUpdating.GetOrAdd(tenantId, _ => new EvoUpdate());

            lock (state)
            {
                if (state.Updating)
                {
                    //an update is already running, remember to run another one once it finished rather than discarding this request
                    state.PendingSession = session;
                    _logger.LogInformation("EvoSaffire: An update is running, another one will follow it.");
                    return;
                }

                state.Updating = true;
            }

            // Runs on the caller's task, so this method completes only after the whole update and
            // its status notification.
            await RunEvoUpdate(tenantId, session);
        }

        private async Task RunEvoUpdate(Guid tenantId, IAdminSession session)
        {
            // Any non-empty error list is reported as one failure message with the errors
            // separated by newlines. An empty list reports completion.
            List<string> res = await UpdateKabaEvoDoors(tenantId, session, null);
            if (res.Count != 0)
            {
                await NotifyStatus(tenantId, Validation.UpdatingEvoLocksError + ": " + string.Join("\n", res), true, false);
                return;
            }

            await NotifyStatus(tenantId, ByteTables.TableUpdateProcess_Comm_UpdateComplete, false, true);
        }

        private async Task RunFollowUpEvoUpdate(Guid tenantId, IAdminSession session)
        {
            // Exceptions are logged rather than rethrown, so this can be started without anyone
            // awaiting it.
            try
            {
                _logger.LogInformation("EvoSaffire: Starting the follow-up lockset update.");
                await RunEvoUpdate(tenantId, session);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "EvoSaffire: Follow-up lockset update failed.");
            }
        }

        /// <summary>
        /// Determines whether the tenant's license has expired.
        /// A failure to resolve the license status is logged and counted as expired.
        /// </summary>
        private async Task<bool> IsLicenseExpired(Guid tenantId, MainDatabaseContext db)
        {
            // Any status other than Expired counts as not expired.
            try
            {
                Customer? customer = await db.Customers.FirstOrDefaultAsync();
                if (customer == null) return true;
                using IServiceScope scope = _serviceScopeFactory.CreateScope();
                ILicenseDirector licenseDirector = scope.ServiceProvider.GetRequiredService<ILicenseDirector>();
                ILicenseInfo license = await licenseDirector.GetLicense(tenantId, customer, false);
                return license.Status == LicenseStatus.Expired;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "EvoSaffire: Unable to resolve the license status, restricting the update to removals only.");
                return true;
            }
        }

        /// <summary>
        /// Items are processed in sequential chunks of the configured size, and process receives
        /// each chunk's starting offset. With 250 items and a size of 100, it is called with
        /// offsets 0, 100 and 200 and chunk sizes 100, 100 and 50. Errors are concatenated in chunk
        /// order, and an empty list makes no calls.
        /// </summary>
        public async Task<List<string>> BulkRequest<T>(List<T> allItems, Func<int, List<T>, Task<List<string>>> process)
        {
            var errorMessages = new List<string>();
            int _BULKSIZE = _config.RequestBulksize;
            if (allItems.Count > 0)
            {
                //put the request to the Evo API in bulk
                for (int i = 0; i < allItems.Count(); i += _BULKSIZE)
                {
                    //The Request Body have that limitation
                    List<T> items = allItems.Skip(i).Take(_BULKSIZE).ToList();

                    errorMessages.AddRange(await process(i, items));
                }
            }

            return errorMessages;
        }

        /// <summary>
        /// Failures are only logged; nothing is returned or thrown to the caller.
        /// </summary>
        public async Task PulseDoors(Guid tenantId, List<string> doors)
        {
            var doorsToSend = new List<string>();
            string errorMessage = "";
            try
            {
                foreach (string door in doors)
                {
                    doorsToSend.Add(door);

                    // A batch is sent once it holds more than 100 ids, so with 250 doors the calls
                    // carry 101, 101 and 48 ids.
                    if (doorsToSend.Count > 100)
                    {
                        //if we reached the limit of 100 we update the 100 doors
                        KabaAPIResponse<bool> response = await _kabaServer.BulkPulseDoors(tenantId, doorsToSend);
                        if (!response.IsSuccess)
                        {
                            // Messages from failed batches are joined with a ",,," separator into
                            // one log line.
                            errorMessage += response.ErrorMessage + ",,,";
                        }
                        doorsToSend = new List<string>();
                    }
                }

                if (doorsToSend.Count > 0)
                {
                    //if the last block does not reach 100 we update all remaining doors
                    KabaAPIResponse<bool> response = await _kabaServer.BulkPulseDoors(tenantId, doorsToSend);
                    if (!response.IsSuccess)
                    {
                        errorMessage += response.ErrorMessage + ",,,";
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception stops any remaining batches and replaces the messages collected so
                // far with the exception message.
                errorMessage = ex.Message;
            }

            if (errorMessage != "")
                _logger.LogError("Errors When Pulsing Evo Locks: " + errorMessage);
        }

        /// <summary>
        /// Enables Evo for the tenant's first customer, which is the flag CommandUpdateKabaEvoDoors
        /// checks before doing any work. With no customer, nothing changes.
        /// </summary>
        public async Task AllowKabaMessage(Guid tenantId)
        {
            try
            {
                using var db = await _databaseLocator.LocateDatabase(tenantId);
                Customer? customer = await db.Customers.FirstOrDefaultAsync();
                if (customer != null)
                {
                    customer.AllowKabaEvo = true;
                    await db.SaveChangesAsync();
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged, not the exception with its stack trace.
                _logger.LogError(ex.Message);
            }
        }

        /// <summary>
        /// Queues an Evo permission event received from Obsidian into the tenant's permission tracker.
        /// </summary>
        private Task ObsidianPermissionEventMessage(Guid tenantId, KabaPermissionEvent permissionEvent)
        {
            try
            {
                // The event is queued rather than applied inline, so the SignalR handler returns
                // at once. The tracker receives it as a one-element batch.
                _workQueue.Enqueue(new ScopedWorkItem(
                    $"tenant:{tenantId}:evo-permission",
                    "EvoPermissionEvent",
                    (sp, ct) => _permissionTracker.ApplyEventsAsync(tenantId, new[] { permissionEvent }),
                    WorkPriority.High,
                    permissionEvent?.CorrelationId));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "EvoSaffire: Unable to queue permission event {correlationId}.", permissionEvent?.CorrelationId);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Asks Obsidian to subscribe to Evo permission events.
        /// Old Obsidian builds don't know the signal, so the failure is only logged.
        /// </summary>
        private async Task SubscribeToPermissionEvents()
        {
            try
            {
                // The hub answers with whether it accepted the subscription. A false answer is
                // logged as a warning, while an exception is logged only at information level.
                bool supported = await _signalRClient.Connection.InvokeAsync<bool>("SubscribeKabaPermissionEvents");
                if (!supported)
                {
                    _logger.LogWarning("EvoSaffire: Obsidian refused the permission event subscription.");
                }
            }
            catch (Exception ex)
            {
                _logger.LogInformation("EvoSaffire: Obsidian does not support permission events: {error}", ex.Message);
            }
        }
    }
}
