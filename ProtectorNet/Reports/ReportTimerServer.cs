/*
 * Keeps one System.Timers.Timer per enabled report setting, stored in a concurrent dictionary
 * under "tenantId:settingId", plus a refresh timer under a fixed key. Start schedules every report
 * due within two days, then arms the refresh timer, which repeats that scheduling at an interval
 * of about two days. InitiateTimer runs an overdue report at once and saves it. It then arms a
 * timer only if the next run falls inside the refresh interval. TimerEvent reloads the setting,
 * runs it, and either gives the same timer the new interval or drops its entry. RunReport changes
 * the setting in place, and callers save the context afterwards.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using System.Collections.Concurrent;
using System.Timers;

namespace ProtectorNet.Reports
{
    public class ReportTimerServer : IReportTimerServer
    {
        private readonly IReportGenerator _reportGenerator;
        private readonly ITenantDatabaseLocator _databaseLocator;
        private readonly ILogger<ReportTimerServer> _logger;
        private readonly IMultiTenantConfigurationManager _multiTenantConfigurationManager;

        /*Id of Timer as key and value as Timer(ticktime) */
        private readonly ConcurrentDictionary<string, System.Timers.Timer> _runningTimers = new();

        /* Timer that runs every 2 days to refresh the timers incase a report has been added*/
        private readonly string REFRESH_TIMER = "REPORT_SCHEDULER:REFRESH";
        public ReportTimerServer(IReportGenerator reportGenerator, ITenantDatabaseLocator databaseLocator,
                           ILogger<ReportTimerServer> logger, IMultiTenantConfigurationManager multiTenantConfigurationManager)
        {
            _reportGenerator = reportGenerator;
            _databaseLocator = databaseLocator;
            _logger = logger;
            _multiTenantConfigurationManager = multiTenantConfigurationManager;
        }

        public async Task Start()
        {
            _logger.LogInformation("Starting Report Email Timer");
            //Start a timer to run every 2 days to refresh/add report timers
            int MAX_TIMER_DAYS = 2;
            DateTime maxDatetime = DateTime.UtcNow.AddDays(MAX_TIMER_DAYS);
            // This runs before the refresh timer is registered, so on this first pass
            // InCurrentRefreshInterval accepts every tick time.
            await ScheduleNextTimers(maxDatetime);

            // The interval is measured after the awaited scheduling, so it is just under two days.
            // Timers repeat by default, so this one refires at that interval.
            double tickTime = (maxDatetime - DateTime.UtcNow).TotalMilliseconds;
            System.Timers.Timer timer = new(tickTime);
            timer.Elapsed += async (sender, e) =>
            {
                try
                {
                    await ScheduleNextTimers(DateTime.UtcNow.AddDays(MAX_TIMER_DAYS));
                }
                catch (Exception ex)
                {
                    this._logger.LogError("Refresh Timer Error: " + ex.ToString());
                }
            };
            timer.Enabled = true;
            timer.Start();
            // If Start runs again, the previous refresh timer is stopped and disposed before it is
            // replaced.
            AddOrUpdateTimer(REFRESH_TIMER, timer);

        }

        public async Task ScheduleNextTimers(DateTime maxDatetime)
        {
            _logger.LogInformation("Scheduling Report Email Timer until " + maxDatetime.ToString());

            // In single-tenant mode only the default tenant is scanned.
            var tenants = _multiTenantConfigurationManager.MultiTenantMode ? _multiTenantConfigurationManager.GetEnabledTenants().ToList() : new List<TenantConfig>{
                    _multiTenantConfigurationManager.GetDefaulTenant(null)};
            /* refresh the timers to account for newly added reports */
            List<ReportEmailSetting> reportSettings;
            foreach (var tenant in tenants)
            {
                using var db = await _databaseLocator.LocateDatabase(tenant.Id);
                // Only enabled settings that are not soft-deleted and are due by the horizon are
                // loaded. Settings due later are picked up by a later refresh.
                reportSettings = await db.ReportEmailSettings.Where(e => e.Disable == false && e.NextDate <= maxDatetime).FilterSoftDeleted().ToListAsync();
                foreach (var setting in reportSettings)
                {
                    // Settings are handled one at a time because InitiateTimer may run a report
                    // and save through this same context, and an EF Core context allows only one
                    // operation at a time.
                    await InitiateTimer(setting, db);
                }
            }
        }
        public double? TimerTicks(string identifier)
        {
            bool timerExisits = _runningTimers.ContainsKey(identifier);
            if (timerExisits) return _runningTimers[identifier].Interval;
            else return null;
        }
        private System.Timers.Timer? GetTimer(string identifier)
        {
            bool timerExisits = _runningTimers.ContainsKey(identifier);
            if (timerExisits) return _runningTimers[identifier];
            else return null;
        }

        /// <summary>
        /// The timer is removed but not stopped. DisableTimer and TimerEvent stop and dispose it
        /// themselves where needed.
        /// </summary>
        private System.Timers.Timer? DeleteTimer(string identifier)
        {
            bool TimerRemoved = _runningTimers.TryRemove(identifier, out var e);
            return e;
        }

        /// <summary>
        /// The old timer is stopped and disposed before the swap. TryUpdate returns false if
        /// another thread changed the entry in between.
        /// </summary>
        private bool AddOrUpdateTimer(string identifier, System.Timers.Timer timer)
        {
            var existing = GetTimer(identifier);
            if (existing != null)
            {
                existing.Stop();
                existing.Dispose();
                return _runningTimers.TryUpdate(identifier, timer, existing);
            }
            else
                return _runningTimers.TryAdd(identifier, timer);
        }
        public async Task InitiateTimer(ReportEmailSetting settings, MainDatabaseContext db)
        {
            int id = settings.Id;
            Guid tenantId = settings.TenantId;
            /* Use Tenant Id to identify timers in concurrent dictironary*/
            string identifier = $"{tenantId}:{id}";
            var nowTime = DateTime.UtcNow;
            var reportTime = settings.NextDate;
            // A setting whose NextDate has already passed, for example by an hour, is run now. The
            // save then persists the changed setting, and the timer is built from the NextDate
            // read after the run.
            if (nowTime > reportTime)
            {
                await RunReport(settings);
                await db.SaveChangesAsync();
                reportTime = settings.NextDate;
            }

            // For example, a NextDate six hours ahead gives 21,600,000 ms.
            double tickTime = (reportTime - nowTime).TotalMilliseconds;
            // A report three days away exceeds a refresh interval of about 172,800,000 ms, so it
            // gets no timer now. A later refresh schedules it once it comes into range.
            if (tickTime <= 0 || !InCurrentRefreshInterval(tickTime)) return;
            System.Timers.Timer timer = new(tickTime);
            // Only the id and tenant are captured, not the entity, so each firing reloads the
            // current setting from the database.
            timer.Elapsed += (sender, e) => TimerEvent(id, tenantId);
            timer.Enabled = true;
            timer.Start();
            // Any existing timer for the same setting is replaced, so calling this again after a
            // settings change does not leave two timers.
            AddOrUpdateTimer(identifier, timer);



        }
        /// <summary>
        /// Removes, stops and disposes the setting's timer. It does nothing if no timer is
        /// registered.
        /// </summary>
        public async Task DisableTimer(ReportEmailSetting settings)
        {
            int id = settings.Id;
            Guid tenantId = settings.TenantId;
            string identifier = $"{tenantId}:{id}";
            var existing = DeleteTimer(identifier);
            if (existing is null) return;

            existing.Stop();
            existing.Dispose();
        }
        /// <summary>
        /// Runs on a timer thread each time the timer fires. A timer whose entry has been removed
        /// still fires, but does nothing here because GetTimer returns null.
        /// </summary>
        private async Task TimerEvent(int id, Guid tenantId)
        {
            try
            {
                string identifier = $"{tenantId}:{id}";
                /* Update the ticktime of the current timer if it still exists*/
                var tenant = _multiTenantConfigurationManager.FindTenant(tenantId);
                if (tenant is null)
                {
                    var orphan = DeleteTimer(identifier);
                    orphan?.Stop();
                    orphan?.Dispose();
                    return;
                }
                var existing = GetTimer(identifier);
                if (existing is not null)
                {
                    //get report settings to see if there were updates .
                    using var db = await _databaseLocator.LocateDatabase(tenantId);
                    var reportSettings = await db.ReportEmailSettings.FilterSoftDeleted().Where(e => e.Id == id).FirstOrDefaultAsync();
                    // A setting that is missing or soft-deleted ends its timer for good.
                    if (reportSettings is null)
                    {
                        existing.Stop();
                        existing.Dispose();
                        DeleteTimer(identifier);
                        return;
                    }

                    await RunReport(reportSettings);
                    await db.SaveChangesAsync();
                    var nowTime = DateTime.UtcNow;
                    var reportTime = reportSettings.NextDate;
                    var tickTime = (reportTime - nowTime).TotalMilliseconds;
                    // Setting Interval on a running System.Timers.Timer restarts its countdown, so
                    // the same timer next fires at the new NextDate.
                    if (tickTime > 0 && InCurrentRefreshInterval(tickTime))
                        existing.Interval = tickTime;
                    else
                    {
                        existing.Stop();
                        existing.Dispose();
                        DeleteTimer(identifier);
                    }
                };
            }
            catch (Exception e)
            {
                // Exceptions are caught and logged here because nothing awaits this task.
                this._logger.LogError("Timer Event Error: " + e.ToString());
            }
        }
        /// <summary>
        /// NextDate is read from the setting after this returns, and the change is saved by the
        /// caller.
        /// </summary>
        public async Task RunReport(ReportEmailSetting settings)
        {
            var id = settings.Id;
            var tenantId = settings.TenantId;
            var nowTime = DateTime.UtcNow;
            bool sent = await _reportGenerator.EmailHelper(settings);

            // LastEmailSent takes the time captured before sending, and only when the email went
            // out. The next time is computed whether or not it did.
            if (sent)
                settings.LastEmailSent = nowTime;
            else
                this._logger.LogError($"Report Email Not Sent for report settings {id} for tenant {tenantId} for time {settings.NextDate}");
            bool set = await _reportGenerator.SetNextTimeForEmail(settings);
            if (!set)
                this._logger.LogError($"Report Email Time could not be update for report settings {id} for tenant {tenantId}");
        }

        /// <summary>
        /// The comparison uses the refresh timer's full Interval, not the time left before it
        /// fires. When no refresh timer is registered, every tick time passes.
        /// </summary>
        private bool InCurrentRefreshInterval(double tickTime)
        {
            if (_runningTimers.ContainsKey(REFRESH_TIMER))
            {
                var refreshTimer = _runningTimers[REFRESH_TIMER];
                if (refreshTimer.Interval <= tickTime) return false;
            }
            return true;
        }

    }


}
