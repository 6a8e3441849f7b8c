/*
 * Schedules automatic backups with one System.Threading.Timer per tenant id, where Guid.Empty
 * stands for the legacy settings that have no tenant. Initialize builds timers from every saved
 * settings file, and UpdateBackupSchedule and Migrate adjust them after settings change.
 * CalculateNextBackup gives each timer its first due time and period, and each tick enters
 * PerformBackup. PerformBackup reloads the settings, runs the backup helper with the matching
 * connection string and then deletes expired backups. Initialize creates a Backup.warning marker
 * in the web server folder when an output folder fails the write test, and UpdateBackupWarning
 * deletes it once all pass.
 */
using App.SystemManager.Backup;
using Microsoft.Extensions.Logging;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace App.SystemManager
{
    public class BackupScheduler
    {
        private readonly IMultiTenantConfigurationManager _multiTenantConfigurationManager;
        private readonly ILogger<BackupScheduler> _log;
        private readonly ProtectorBackupHelper _backupHelper;
        private readonly IPathLocator _pathLocator;
        private readonly WebServerOptions _webServerOptions;
        private readonly BackupSettingsManager _settingsManager;

        /// <summary>
        /// An id has a timer only while its schedule is not Disabled; Dictionary.Add throws if an
        /// id is added twice.
        /// </summary>
        private Dictionary<Guid, Timer> _backupTimers = new Dictionary<Guid, Timer>();

        public BackupScheduler(IMultiTenantConfigurationManager multiTenantConfigurationManager,
                               BackupSettingsManager settingsManager,
                               ProtectorBackupHelper backupHelper,
                               ILogger<BackupScheduler> log,
                               IPathLocator pathLocator,
                               WebServerOptions webServerOptions)
        {
            _multiTenantConfigurationManager = multiTenantConfigurationManager;
            _log = log;
            _backupHelper = backupHelper;
            _pathLocator = pathLocator;
            _webServerOptions = webServerOptions;
            _settingsManager = settingsManager;
        }

        /// <summary>
        /// Adds to _backupTimers without clearing it first, so a second call would throw on the
        /// repeated ids. Disabled settings are still write-tested, so the warning covers every
        /// output folder.
        /// </summary>
        public void Initialize()
        {
            bool writeFailed = false;
            foreach (BackupRunnerSettings settings in _settingsManager.LoadAll())
            {
                if (!_settingsManager.DirectoryHasWritePermission(settings.OutputFolder))
                    writeFailed = true;

                if (settings.BackupInterval == BackupIntervalMode.Disabled)
                    continue;
                Guid id = settings.TenantId.HasValue ? settings.TenantId.Value : Guid.Empty;
                // Created stopped, with the id as callback state; CalculateNextBackup starts it.
                Timer timer = new Timer(PerformBackup, id, Timeout.Infinite, Timeout.Infinite);
                _backupTimers.Add(id, timer);
                CalculateNextBackup(settings, timer);
            }

            string warnPath = Path.Combine(_pathLocator.WebServerPath, "Backup.warning");
            if (writeFailed && !File.Exists(warnPath))
            {
                File.Create(warnPath).Dispose();
                _log.LogInformation("Cannot write to one or more backup output folders, creating warning");
            }
        }

        /// <summary>
        /// Brings one tenant's timer in line with its saved settings. It creates a timer if the
        /// schedule became active, disposes and forgets the timer if the schedule became Disabled,
        /// and otherwise recomputes the due time so a changed day or time takes effect.
        /// </summary>
        public void UpdateBackupSchedule(Guid id)
        {
            BackupRunnerSettings settings = _settingsManager.Load(id);
            Timer timer = null;
            if (!_backupTimers.ContainsKey(id) && settings.BackupInterval != BackupIntervalMode.Disabled)
            {
                timer = new Timer(PerformBackup, id, Timeout.Infinite, Timeout.Infinite);
                _backupTimers.Add(id, timer);
            }
            else if (_backupTimers.ContainsKey(id))
                timer = _backupTimers[id];

            if (timer != null && settings.BackupInterval == BackupIntervalMode.Disabled)
            {
                _log.LogInformation("Backup schedule disabled, removing backup timer for {0}", id);
                timer.Dispose();
                _backupTimers.Remove(id);
            }
            else if (timer != null) //Allows us to change the schedule of automatic backups if the appconfig changes
            {
                CalculateNextBackup(_settingsManager.Load(id), timer);
            }
        }

        /// <summary>
        /// On-demand backup outside the timers. Nothing is caught, so a failed load, lookup or
        /// backup throws to the caller, and old backups are then not cleaned.
        /// </summary>
        public async Task RunBackup(Guid? tenantId)
        {
            BackupRunnerSettings backupSettings = _settingsManager.Load(tenantId);
            _backupHelper.PerformBackup(
                backupSettings,
                tenantId.HasValue ? tenantId.Value : Guid.Empty,
                _webServerOptions.DatabaseProvider,
                      await GetConnectionString(backupSettings.TenantId));
            CleanupOldBackups(backupSettings);
        }

        /// <summary>
        /// Disposes every timer and then schedules only the migrated tenant; settings.TenantId must
        /// have a value or .Value throws.
        /// </summary>
        public void Migrate(BackupRunnerSettings settings)
        {
            foreach (Timer timer in _backupTimers.Values)
                timer.Dispose();
            _backupTimers.Clear();
            UpdateBackupSchedule(settings.TenantId.Value);
        }

        public void UpdateBackupWarning()
        {
            bool writeFailed = false;
            foreach (BackupRunnerSettings settings in _settingsManager.LoadAll())
            {
                if (!_settingsManager.DirectoryHasWritePermission(settings.OutputFolder))
                    writeFailed = true;
            }
            string warnPath = Path.Combine(_pathLocator.WebServerPath, "Backup.warning");
            if (File.Exists(warnPath) && !writeFailed)
            {
                File.Delete(warnPath);
                _log.LogInformation("Removing backup warn file, can write to all output folders");
            }
        }

        /// <summary>
        /// SelectedTime must be set, and WeeklyDayOfWeek too for weekly mode. Disabled never
        /// reaches here, since both callers drop disabled schedules first.
        /// </summary>
        private void CalculateNextBackup(BackupRunnerSettings settings, Timer timer)
        {
            double interval = 0;
            double timeToNextBackup = 0;
            DateTime firstBackup = DateTime.Today;
            bool passedBackupTimeToday = DateTime.Today + settings.SelectedTime.Value.TimeOfDay < DateTime.Now;

            switch (settings.BackupInterval)
            {
                // A month has no fixed length, so a monthly schedule wakes daily and PerformBackup
                // skips the other days.
                case BackupIntervalMode.Daily:
                case BackupIntervalMode.Monthly:
                    if (passedBackupTimeToday)
                        firstBackup = firstBackup.AddDays(1);
                    timeToNextBackup = TimeSpan.FromDays(1).TotalMilliseconds;
                    break;
                case BackupIntervalMode.Weekly:
                    if (passedBackupTimeToday && firstBackup.DayOfWeek == settings.WeeklyDayOfWeek.Value)
                        firstBackup = firstBackup.AddDays(1);
                    // Days forward to the chosen weekday, 0 to 6. Example: today Wednesday (3) and
                    // chosen Monday (1) give (1 - 3 + 7) % 7 = 5, so the next Monday. When today
                    // is the chosen day and its time has passed, the line above moves to tomorrow
                    // and this adds 6, one week ahead.
                    firstBackup = firstBackup.AddDays(((int)settings.WeeklyDayOfWeek.Value - (int)firstBackup.DayOfWeek + 7) % 7);
                    timeToNextBackup = TimeSpan.FromDays(7).TotalMilliseconds;
                    break;
            }
            firstBackup += settings.SelectedTime.Value.TimeOfDay;
            // At most about seven days in milliseconds, which fits the int that Timer.Change
            // takes, as does the weekly period of 604,800,000.
            interval = (firstBackup - DateTime.Now).TotalMilliseconds;

            _log.LogInformation("Scheduling {0} backup to run at {1} reoccurring {2}", settings.TenantId.HasValue ? settings.TenantId.Value : Guid.Empty, firstBackup, settings.BackupInterval);
            timer.Change((int)interval, (int)timeToNextBackup);
        }

        /// <summary>
        /// Timer callback on a thread-pool thread. Task.Run lets it await the connection-string
        /// lookup, and the catch logs any failure rather than letting it escape the task.
        /// </summary>
        private void PerformBackup(object state)
        {
            Task.Run(async () =>
            {
                try
                {
                    Guid tenantId = (Guid)state;
                    // Reloaded on each tick, so edits on disk apply without rescheduling. In
                    // monthly mode only one day per month passes the check below:
                    // MonthlyDayOfMonth 31 in April gives Math.Min(31, 30) = 30.
                    BackupRunnerSettings backupSettings = _settingsManager.Load(tenantId);
                    // A monthly schedule backs up on its day, or on the last day of a shorter month.
                    if (backupSettings.BackupInterval == BackupIntervalMode.Monthly && DateTime.Today.Day != Math.Min(backupSettings.MonthlyDayOfMonth, DateTime.DaysInMonth(DateTime.Today.Year, DateTime.Today.Month)))
                        return;
                    _log.LogInformation("Performing scheduled backup for {0}", tenantId);
                    _backupHelper.PerformBackup(backupSettings,
                                                tenantId,
                                                _webServerOptions.DatabaseProvider,
                                                await GetConnectionString(backupSettings.TenantId));
                    CleanupOldBackups(backupSettings);
                }
                catch (Exception e)
                {
                    _log.LogError(e, "Failed performing scheduled backup");
                }
            });
        }

        /// <summary>
        /// Acts only when age-based removal is on, and only on *.prbak files in OutputFolder. With
        /// an interval of 30, a file last written 31 days ago is deleted and one from 29 days ago
        /// is kept. An error on one file is swallowed so the rest are still checked.
        /// </summary>
        private void CleanupOldBackups(BackupRunnerSettings settings)
        {
            if (!settings.AutomaticallyRemoveBackupsOlderThenXDays)
                return;
            DirectoryInfo directory = new DirectoryInfo(settings.OutputFolder);
            DateTime removeAfter = DateTime.Now.AddDays(settings.AutomaticallyRemoveBackupsOlderThenInterval * -1);
            foreach (FileInfo info in directory.GetFiles("*.prbak"))
            {
                try
                {
                    if (info.LastWriteTime < removeAfter)
                    {
                        _log.LogInformation("Removing old backup {0}", info.Name);
                        File.Delete(info.FullName);
                    }
                }
                catch { }
            }
        }

        private string GetProfilePicturePath(Guid? tenantId) => _pathLocator.GetUploadPath(tenantId, UploadType.UserProfilePicture);

        private string GetMapPicturePath(Guid? tenantId) => _pathLocator.GetUploadPath(tenantId, UploadType.Map);

        /// <summary>
        /// No tenant id means the legacy setup, which uses the connection string in
        /// WebServerOptions; otherwise the tenant's configuration supplies it.
        /// </summary>
        private async Task<string> GetConnectionString(Guid? tenantId)
        {
            if (!tenantId.HasValue)
                return _webServerOptions.ConnectionString;

            TenantConfig tenant = await _multiTenantConfigurationManager.FindTenant(tenantId.Value);
            return tenant.ConnectionString;
        }
    }
}
