/*
 * Keeps one System.Threading.Timer per tenant that fires a backup on a daily, weekly or monthly schedule
 * read from that tenant's settings file, and also runs backups on demand. Initialize builds the
 * timers at startup, and UpdateBackupSchedule and Migrate rebuild them after settings change. Each
 * firing reloads the settings, passes them with a connection string to the shared backup helper,
 * then prunes old .prbak files. All methods share the _backupTimers dictionary keyed by tenant id,
 * and a Backup.warning file in the web server folder flags output folders that cannot be written.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;
using System.Threading;
using System.Collections.Generic;
using ProtectorNet.CommonActors;

using System.IO;
using ProtectorNet.Config.Abstract;

namespace ProtectorNet.Backups.Backup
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
        /// Maps a tenant id to its scheduling timer. Settings with no TenantId are keyed by
        /// Guid.Empty, which BackupSettingsManager.Load maps back to Backup.settings. A tenant has
        /// an entry only while its schedule is not Disabled.
        /// </summary>
        private Dictionary<Guid, Timer> _backupTimers = new Dictionary<Guid, Timer>();
        private readonly object _timersLock = new object();

        public BackupScheduler(IMultiTenantConfigurationManager multiTenantConfigurationManager, 
            BackupSettingsManager settingsManager, ProtectorBackupHelper backupHelper, 
            ILogger<BackupScheduler> log, IPathLocator pathLocator, WebServerOptions webServerOptions)
        {
            _multiTenantConfigurationManager = multiTenantConfigurationManager;
            
            _log = log;
            _backupHelper = backupHelper;
            _pathLocator = pathLocator;
            _webServerOptions = webServerOptions;
            _settingsManager = settingsManager;

            // Removing a tenant deletes its settings file, so that tenant's timer finds no
            // settings at its next firing and disposes itself.
            _multiTenantConfigurationManager.OnTenantRemove += DeleteBackupSettingsFile;

        }

        /// <summary>
        /// Meant to run once at startup; a second call would add the same keys again, and
        /// Dictionary.Add throws on a duplicate key.
        /// </summary>
        public void Initialize()
        {
            bool warnAboutOutputDirectory = false;
            foreach (var settings in _settingsManager.LoadAll())
            {
                // The write check runs for every settings file, including disabled ones, and it
                // creates any missing output folder as a side effect.
                if (!_settingsManager.DirectoryHasWritePermission(settings.OutputFolder))
                    warnAboutOutputDirectory = true;
                
                if(settings.BackupInterval == BackupIntervalMode.Disabled) continue;
                var tenantId = (settings.TenantId != null) ? settings.TenantId.Value : Guid.Empty;
                var tenant = _multiTenantConfigurationManager.FindTenant(tenantId).GetAwaiter().GetResult();
                
                if (settings.TenantId == null || tenant != null)
                {
                    // Created with infinite due time and period, so it stays idle until
                    // CalculateNextBackup sets the real schedule; the tenant id comes back as the
                    // callback state.
                    var timer = new Timer(PerformBackup, tenantId, Timeout.Infinite, Timeout.Infinite);
                    lock (_timersLock)
                        _backupTimers.Add(tenantId, timer);
                    CalculateNextBackup(settings, timer);
                }
            }

            string backupFile = Path.Combine(_pathLocator.WebServerPath, "Backup.warning");
            // Only Initialize creates the warning file, and an existing file is left alone;
            // UpdateBackupWarning is the only code that removes it.
            if (warnAboutOutputDirectory && !System.IO.File.Exists(backupFile))
            {
                System.IO.File.Create(backupFile).Dispose();
                _log.LogInformation("Cannot write to one or more backup output folders, creating warning");
            }
        }

        /// <summary>
        /// Missing settings leave any timer untouched. Otherwise there are three outcomes: with no
        /// timer and a Disabled schedule nothing happens, an existing timer with a Disabled
        /// schedule is disposed and dropped, and any other case creates or reuses the timer and
        /// reschedules it from freshly loaded settings.
        /// </summary>
        public void UpdateBackupSchedule(Guid id)
        {
            var settings = _settingsManager.Load(id);

            if (settings == null)
                return;

            lock (_timersLock)
            {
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
                    return;
                }

                if (timer != null)
                {
                    CalculateNextBackup(settings, timer);
                }
            }

        }

        /// <summary>
        /// Runs one backup immediately, outside the timers. A null tenant loads Backup.settings and
        /// uses the web server's own connection string. The method returns the helper's result, or
        /// null when no settings file exists, and prunes old backups afterwards using the same
        /// settings.
        /// </summary>
        public async Task<string> RunBackup(Guid? tenantId, bool createFile)
        {
            var backupSettings = _settingsManager.Load(tenantId);

            if (backupSettings == null)
                return null;

            var result = _backupHelper.PerformBackup(backupSettings, 
                tenantId ?? Guid.Empty, 
                _webServerOptions.DatabaseProvider, 
                await GetConnectionString(backupSettings.TenantId), 
                createFile);

            CleanupOldBackups(backupSettings);

            return result;
        }

        /// <summary>
        /// Guid.Empty checks the default Backup.settings file rather than a tenant file.
        /// </summary>
        public bool HasSettings(Guid tenantId)
        {
            var backupSettings = _settingsManager.Load(tenantId);

            if (backupSettings == null)
                return false;

            return true;
        }

        /// <summary>
        /// Drops every existing timer, then schedules only the tenant named in settings, so
        /// settings.TenantId must hold a value.
        /// </summary>
        public void Migrate(BackupRunnerSettings settings)
        {
            lock (_timersLock)
            {
                foreach(var timer in _backupTimers.Values)
                    timer.Dispose();

                _backupTimers.Clear();
                UpdateBackupSchedule(settings.TenantId.Value);
            }
        }

        /// <summary>
        /// Only deletes the warning file, once every output folder passes the write check; creating
        /// it is left to Initialize.
        /// </summary>
        public void UpdateBackupWarning()
        {
            bool warnAboutOutputDirectory = false;
            foreach (var settings in _settingsManager.LoadAll())
            {
                if (!_settingsManager.DirectoryHasWritePermission(settings.OutputFolder))
                    warnAboutOutputDirectory = true;
            }
            string backupFile = Path.Combine(_pathLocator.WebServerPath, "Backup.warning");

            if (System.IO.File.Exists(backupFile) && !warnAboutOutputDirectory)
            {
                System.IO.File.Delete(backupFile);
                _log.LogInformation("Removing backup warn file, can write to all output folders");
            }
        }

        /// <summary>
        /// Handler for the tenant-removal event subscribed in the constructor; a missing file is
        /// ignored.
        /// </summary>
        public async void DeleteBackupSettingsFile(object sender, Guid tenantId)
        {
            string outpufile = Path.Combine(_pathLocator.SysManagerConfigPath, $"{tenantId}.settings");

            if (System.IO.File.Exists(outpufile))
            {
                System.IO.File.Delete(outpufile);
                _log.LogInformation($"Deleted Backup Settings File For Delete Tenant {tenantId}");
            }
        }

        /// <summary>
        /// Works out the first run from today's date plus the time of day in SelectedTime, then
        /// sets the timer's due time to that moment and its period to one or seven days. The flag
        /// below is true when that time of day has already passed today. For example, a daily
        /// schedule at 02:00 checked at 10:00 gives 02:00 tomorrow.
        /// </summary>
        private void CalculateNextBackup(BackupRunnerSettings settings, Timer timer)
        {
            double milliSecondsUntilNextBackup = 0;
            double intervalMillis = 0;
            DateTime nextBackup = DateTime.Today;
            bool today = DateTime.Today + settings.SelectedTime.Value.TimeOfDay < DateTime.Now;
            switch (settings.BackupInterval)
            {
                // A month has no fixed length, so a monthly schedule wakes daily and PerformBackup
                // skips the other days.
                case BackupIntervalMode.Daily:
                case BackupIntervalMode.Monthly:
                    if (today)
                        nextBackup = nextBackup.AddDays(1);

                    intervalMillis = TimeSpan.FromDays(1).TotalMilliseconds;
                    break;
                case BackupIntervalMode.Weekly:
                    // If the chosen weekday is today and its time has passed, counting starts from
                    // tomorrow. From Monday (1) to Wednesday (3) gives (3 - 1 + 7) % 7 = 2 days
                    // ahead. On a Wednesday after the time, counting from Thursday (4) gives (3 -
                    // 4 + 7) % 7 = 6 days, the next Wednesday.
                    if (today && nextBackup.DayOfWeek == settings.WeeklyDayOfWeek.Value)
                        nextBackup = nextBackup.AddDays(1);

                    nextBackup = nextBackup.AddDays(((int)settings.WeeklyDayOfWeek.Value - (int)nextBackup.DayOfWeek + 7) % 7);
                    intervalMillis = TimeSpan.FromDays(7).TotalMilliseconds;
                    break;
                
            }

            nextBackup = nextBackup + settings.SelectedTime.Value.TimeOfDay;
            milliSecondsUntilNextBackup = (nextBackup - DateTime.Now).TotalMilliseconds;

            _log.LogInformation("Scheduling {0} backup to run at {1} reoccurring {2}",
                (settings.TenantId != null) ? settings.TenantId.Value : Guid.Empty, 
                nextBackup,
                settings.BackupInterval);

            // The period repeats the backup every day or week without any further rescheduling.
            timer.Change((int)milliSecondsUntilNextBackup, (int)intervalMillis);
        }

        /// <summary>
        /// Timer callback. The work moves to Task.Run so it can await the connection string lookup,
        /// and every exception is caught and logged so one failed backup does not stop later
        /// firings.
        /// </summary>
        private void PerformBackup(object state)
        {
            Task.Run(async () =>
            {
                try
                {
                    var tenantId = (Guid)state;
                    var backupSettings = _settingsManager.Load(tenantId);

                    // No settings means the file has been deleted, for example on tenant removal,
                    // so the timer disposes itself and leaves the dictionary.
                    if (backupSettings == null)
                    {
                        Timer timer;
                        lock (_timersLock)
                        {
                            if (_backupTimers.TryGetValue(tenantId, out timer))
                                _backupTimers.Remove(tenantId);
                        }
                        if (timer != null)
                        {
                            _log.LogInformation("Backup schedule disabled due to Tenant Not Being Found, removing backup timer for {0}", tenantId);
                            await timer.DisposeAsync();
                        }
                        return;
                    }
                    // A monthly schedule backs up on its day, or on the last day of a shorter month.
                    if (backupSettings.BackupInterval == BackupIntervalMode.Monthly && DateTime.Today.Day != Math.Min(backupSettings.MonthlyDayOfMonth, DateTime.DaysInMonth(DateTime.Today.Year, DateTime.Today.Month)))
                        return;
                        
                    _log.LogInformation("Performing scheduled backup for {0}", tenantId);
                    _backupHelper.PerformBackup(backupSettings, tenantId, _webServerOptions.DatabaseProvider, await GetConnectionString(backupSettings.TenantId), true);

                    CleanupOldBackups(backupSettings);

                }
                catch (Exception e)
                {
                    _log.LogError(e, "Failed performing scheduled backup");
                }
            });
        }

        /// <summary>
        /// Deletes only *.prbak files directly in the output folder whose last write time is older
        /// than the configured number of days; with 30, anything last written more than 30 days
        /// before now is removed. A file that cannot be deleted is skipped silently.
        /// </summary>
        private void CleanupOldBackups(BackupRunnerSettings settings)
        {
            if (!settings.AutomaticallyRemoveBackupsOlderThenXDays)
                return;

            var directory = new System.IO.DirectoryInfo(settings.OutputFolder);

            var expireDate = DateTime.Now.AddDays(settings.AutomaticallyRemoveBackupsOlderThenInterval * -1);

            foreach (var file in directory.GetFiles("*.prbak"))
            {
                try
                {
                    if (file.LastWriteTime < expireDate)
                    {
                        _log.LogInformation("Removing old backup {0}", file.Name);
                        System.IO.File.Delete(file.FullName);
                    }

                }
                catch {  }

            }
        }




        
        private string GetProfilePicturePath(Guid? tenantId) => _pathLocator.GetUploadPath(tenantId, UploadType.UserProfilePicture);
        private string GetMapPicturePath(Guid? tenantId) => _pathLocator.GetUploadPath(tenantId, UploadType.Map);
        /// <summary>
        /// A null tenant uses the server's own connection string; otherwise the tenant record is
        /// looked up and its connection string is used.
        /// </summary>
        private async Task<string> GetConnectionString(Guid? tenantId)
        {
            if (tenantId == null)
                return  _webServerOptions.ConnectionString;

            var tenant = await _multiTenantConfigurationManager.FindTenant(tenantId.Value);
            return tenant.ConnectionString;
        }
    }
}
