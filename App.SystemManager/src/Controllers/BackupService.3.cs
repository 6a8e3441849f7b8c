/*
 * Handles the authorized HTTP API for backups. It reads and writes per-tenant backup settings as
 * JSON files under SysManagerConfigPath, lists matching backup files in the configured output
 * folder, and triggers an immediate backup through BackupScheduler. It also restores from a backup
 * file, which is either already in the output folder or uploaded. In multi-tenant mode, most
 * endpoints need a tenant id that resolves to an existing tenant; otherwise they use the single
 * legacy Backup.settings file and the web server's own connection string. A restore stops the web
 * server service if it is running, restores the SQL section and then four upload folders from the
 * backup document, and restarts the service afterward.
 */
using App.SystemManager.Backup;
using App.SystemManager.Backup.Database;
using App.SystemManager.Lang;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Native.Abstract;
using ProtectorNet.Native.Abstract.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Security.Claims;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace App.SystemManager.Controllers
{
	/// <summary>
	/// The class-level Authorize attribute applies to every action below.
	/// </summary>
	[Microsoft.AspNetCore.Authorization.Authorize()]
    public class BackupService : SystemManagerBaseController
    {
        readonly IMultiTenantConfigurationManager _multiTenantConfigurationManager;
        readonly BackupSettingsManager _backupSettingsManager;
        readonly BackupScheduler _backupScheduler;
        readonly WebServerOptions _webServerOptions;
        readonly IPathLocator _pathLocator;
        readonly IDatabaseBackupFactory _databaseBackupFactory;
        readonly IServiceManager _serviceManager;
        readonly ITenantDatabaseLocator _databaseLocator;
        public BackupService(BackupScheduler backupScheduler, BackupSettingsManager backupSettingsManager, IMultiTenantConfigurationManager multiTenantConfigurationManager, WebServerOptions webServerOptions, IPathLocator pathLocator, IDatabaseBackupFactory databaseBackupFactory, IServiceManager serviceManager, ITenantDatabaseLocator databaseLocator)
        {
            _multiTenantConfigurationManager = multiTenantConfigurationManager;
            _backupSettingsManager = backupSettingsManager;
            _backupScheduler = backupScheduler;
            _webServerOptions = webServerOptions;
            _pathLocator = pathLocator;
            _databaseBackupFactory = databaseBackupFactory;
            _serviceManager = serviceManager;
            _databaseLocator = databaseLocator;
        }
        /// <summary>
        /// The tenant id is optional in the route. In single-tenant mode it is ignored and
        /// Backup.settings is read. In multi-tenant mode the tenant must exist, and "{id}.settings"
        /// is read, which is the same naming that BackupSettingsManager uses.
        /// </summary>
        [HttpGet("/api/BackupSettings"), HttpGet("/api/BackupSettings/{TenantId}")]
        public async Task<BackupSettingsResponse> QueryBackupSettings([FromRoute()] Guid? tenantId)
        {
            var backupSettings = "Backup.settings";
            if (_multiTenantConfigurationManager.MultiTenantMode)
            {
                if (tenantId == null) throw new InvalidOperationException(global::App.SystemManager.Lang.SysManager.TenantRequired);
                TenantConfig tenant = await _multiTenantConfigurationManager.FindTenant(tenantId.Value);
                if (tenant == null) throw new InvalidOperationException(global::App.SystemManager.Lang.SysManager.TenantInvalid);
                backupSettings = $"{tenant.Id}.settings";
            }
            string pathToConfig = Path.Combine(_pathLocator.SysManagerConfigPath, backupSettings);
            // With no settings file, the endpoint returns defaults. These are removal of backups
            // older than 7 days, every content type on, compression on, and encryption off.
            // Interval, folder, time and day fields keep their type defaults.
            if (!System.IO.File.Exists(pathToConfig)) return new BackupSettingsResponse()
            {
                AutomaticallyRemoveBackupsOlderThenInterval = 7,
                AutomaticallyRemoveBackupsOlderThenXDays = true,
                BackupDatabase = true,
                BackupUserProfilePictures = true,
                BackupMapPictures = true,
                BackupNotificationSounds = true,
                BackupNotificationPictures = true,
                CompressBackup = true,
                EncryptBackup = false,
                EncryptedBackupParaphrase = null
            };
            using (var fs = new FileStream(pathToConfig, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using (var reader = new StreamReader(fs))
                {
                    var serializer = new JsonSerializer();
                    var settings = (BackupRunnerSettings)serializer.Deserialize(reader, typeof(BackupRunnerSettings));
                    // A file whose JSON content is empty or the literal null deserializes to null
                    // and gets the same defaults as a missing file.
                    if (settings == null) return new BackupSettingsResponse
                    {
                        AutomaticallyRemoveBackupsOlderThenInterval = 7,
                        AutomaticallyRemoveBackupsOlderThenXDays = true,
                        BackupDatabase = true,
                        BackupUserProfilePictures = true,
                        BackupMapPictures = true,
                        BackupNotificationPictures = true,
                        BackupNotificationSounds = true,
                        CompressBackup = true,
                        EncryptBackup = false,
                        EncryptedBackupParaphrase = null
                    };
                    // SelectedTime is formatted with hh and tt, giving 12-hour text with an AM/PM
                    // marker. A null time stays null.
                    return new BackupSettingsResponse
                    {
                        AutomaticallyRemoveBackupsOlderThenInterval = settings.AutomaticallyRemoveBackupsOlderThenInterval,
                        AutomaticallyRemoveBackupsOlderThenXDays = settings.AutomaticallyRemoveBackupsOlderThenXDays,
                        BackupDatabase = settings.BackupDatabase,
                        BackupInterval = settings.BackupInterval,
                        BackupUserProfilePictures = settings.BackupUserProfilePictures,
                        BackupMapPictures = settings.BackupMapPictures,
                        BackupNotificationPictures = settings.BackupNotificationPictures,
                        BackupNotificationSounds = settings.BackupNotificationSounds,
                        CompressBackup = settings.CompressBackup,
                        EncryptBackup = settings.EncryptBackup,
                        EncryptedBackupParaphrase = settings.EncryptedBackupParaphrase,
                        MonthlyDayOfMonth = settings.MonthlyDayOfMonth,
                        OutputFolder = settings.OutputFolder,
                        SelectedTime = settings.SelectedTime?.ToString("hh:mm:ss tt"),
                        WeeklyDayOfWeek = settings.WeeklyDayOfWeek
                    };
                }
            }
        }
        /// <summary>
        /// This endpoint does not check multi-tenant mode. A missing id becomes Guid.Empty, which
        /// Load maps to the legacy Backup.settings file.
        /// </summary>
        [HttpGet("/api/AvailableBackupFiles"), HttpGet("/api/AvailableBackupFiles/{id}")]
        public object QueryAvailableBackupFiles([FromRoute()] Guid? id)
        {
            var tenantId = Guid.Empty;
            if (id != null) tenantId = id.Value;

            var settings = _backupSettingsManager.Load(tenantId);
            if (settings == null) return new AvailableBackupFilesResponse();

            // These prefixes apply only when the stored OutputFileName is empty. With no id, the
            // fallback is the vendor SQLDatabase text plus "_"; with an id, it is the tenant Guid
            // plus "_".
            if (id == null && (settings.OutputFileName == null || settings.OutputFileName.Length == 0)) settings.OutputFileName = global::App.SystemManager.Lang.Vendor.SQLDatabase + "_";
            if (id != null && string.IsNullOrEmpty(settings.OutputFileName)) settings.OutputFileName = tenantId.ToString().Replace(" ", "") + "_";
            // A missing output folder yields an empty list rather than an error.
            if (!Directory.Exists(settings.OutputFolder)) return new AvailableBackupFilesResponse();
            var availableFiles = new List<BackupFileDesription>();
            // The escaped prefix must be followed by exactly 14 digits and ".prbak". With prefix
            // "Site_", "Site_" plus 14 digits plus ".prbak" matches, but "Site_Old_" plus digits
            // does not, so tenants sharing one folder see only their own files.
            var regex = new Regex($"^{Regex.Escape(settings.OutputFileName)}" + "[0-9]{14}" + "\\.prbak$");
            // The "*.prbak" pattern narrows the listing first; the regex then applies the exact
            // name rule.
            foreach (var file in Directory.GetFiles(settings.OutputFolder, "*.prbak"))
            {
                if (!regex.IsMatch(Path.GetFileName(file))) continue;
                var fileNameWithoutExt = Path.GetFileNameWithoutExtension(file);
                if (!fileNameWithoutExt.Contains("_")) continue;
                // The timestamp starts after the last underscore. When the prefix ends in "_", the
                // 14 matched digits are read as year (4), month, day, 24-hour hour, minute and
                // second (2 each). Digits forming no valid date, such as month 13, make the
                // DateTime constructor throw and fail the request.
                var dateIndex = fileNameWithoutExt.LastIndexOf('_') + 1;
                
                var year = int.Parse(fileNameWithoutExt.Substring(dateIndex, 4));
                var month = int.Parse(fileNameWithoutExt.Substring(dateIndex + 4, 2));
                var dayOfMonth = int.Parse(fileNameWithoutExt.Substring(dateIndex + 6, 2));
                var hour = int.Parse(fileNameWithoutExt.Substring(dateIndex + 8, 2));
                var minute = int.Parse(fileNameWithoutExt.Substring(dateIndex + 10, 2));
                var second = int.Parse(fileNameWithoutExt.Substring(dateIndex + 12, 2));
                availableFiles.Add(new BackupFileDesription
                {
                    DateRaw = new DateTime(year, month, dayOfMonth, hour, minute, second),
                    Path = file,
                    Name = Path.GetFileName(file),
                    Size = new FileInfo(file).Length
                });
            }

            // Files are returned newest first by their parsed timestamp, not by file-system dates.
            return new AvailableBackupFilesResponse(availableFiles.OrderByDescending(a => a.DateRaw));
        }
        /// <summary>
        /// Settings are bound from form fields. In multi-tenant mode the output prefix is the
        /// tenant name without spaces, so "North Site" gives "NorthSite_", the same prefix that
        /// BackupSettingsManager.Migrate builds.
        /// </summary>
        [HttpPost("/api/BackupSettings"), HttpPost("/api/BackupSettings/{TenantId}")]
        public async Task<UpdateBackupSettingsResponse> SaveBackupSettings([FromForm()] UpdateBackupSettings request, [FromRoute()] Guid? tenantId = null)
        {
            var backupSettings = "Backup.settings";
            var outputName = global::App.SystemManager.Lang.Vendor.SQLDatabase + "_";
            if (_multiTenantConfigurationManager.MultiTenantMode)
            {
                if (tenantId == null) throw new InvalidOperationException(global::App.SystemManager.Lang.SysManager.TenantRequired);
                TenantConfig tenant = await _multiTenantConfigurationManager.FindTenant(tenantId.Value);
                if (tenant == null) throw new InvalidOperationException(global::App.SystemManager.Lang.SysManager.TenantInvalid);
                backupSettings = $"{tenant.Id}.settings";
                outputName = tenant.Name.Replace(" ", "") + "_";
            }
            // The folder check runs first and creates the folder if it is missing, so an
            // unwritable folder throws before the settings file is opened.
            if (!_backupSettingsManager.DirectoryHasWritePermission(request.OutputFolder)) throw new InvalidOperationException(global::App.SystemManager.Lang.SysManager.NoWritePermissions);
            string pathToConfig = Path.Combine(_pathLocator.SysManagerConfigPath, backupSettings);
            // FileMode.Create truncates any existing file, so the whole settings object is
            // replaced rather than merged.
            using (var fs = new FileStream(pathToConfig, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                // TenantId is stored exactly as it came from the route, and
                // AutoGenerateOutputFileName is always set to true here.
                var brs = new BackupRunnerSettings
                {
                    TenantId = tenantId,
                    AutoGenerateOutputFileName = true,
                    AutomaticallyRemoveBackupsOlderThenInterval = request.AutomaticallyRemoveBackupsOlderThenInterval,
                    AutomaticallyRemoveBackupsOlderThenXDays = request.AutomaticallyRemoveBackupsOlderThenXDays,
                    BackupDatabase = request.BackupDatabase,
                    BackupInterval = request.BackupInterval.Value,
                    BackupUserProfilePictures = request.BackupUserProfilePictures,
                    BackupMapPictures = request.BackupMapPictures,
                    BackupNotificationPictures = request.BackupNotificationPictures,
                    BackupNotificationSounds = request.BackupNotificationSounds,
                    CompressBackup = request.CompressBackup,
                    EncryptBackup = request.EncryptBackup,
                    EncryptedBackupParaphrase = request.EncryptedBackupParaphrase,
                    MonthlyDayOfMonth = request.MonthlyDayOfMonth,
                    OutputFileName = outputName,
                    OutputFolder = request.OutputFolder,
                    SelectedTime = request.SelectedTime,
                    WeeklyDayOfWeek = request.WeeklyDayOfWeek,
                    Username = "",
                };
                using (var writer = new StreamWriter(fs))
                {
                    var serializer = new JsonSerializer();
                    serializer.Serialize(writer, brs, typeof(BackupRunnerSettings));
                }
            }
            // The scheduler is updated only after the using blocks have flushed and closed the
            // file. A null tenant id is passed as Guid.Empty, which selects the legacy schedule.
            _backupScheduler.UpdateBackupWarning();
            _backupScheduler.UpdateBackupSchedule(tenantId != null ? tenantId.Value : Guid.Empty);
            return new UpdateBackupSettingsResponse();
        }
        /// <summary>
        /// After the tenant check, the nullable tenant id is passed to RunBackup unchanged, and
        /// this action returns only after that call completes.
        /// </summary>
        [HttpPost("/api/BackupSettings/DoBackup"), HttpPost("/api/BackupSettings/DoBackup/{TenantId}")]
        public async Task<RunBackupResponse> PerformBackup([FromRoute()] Guid? tenantId = null)
        {
            if (_multiTenantConfigurationManager.MultiTenantMode)
            {
                if (tenantId == null) throw new InvalidOperationException(global::App.SystemManager.Lang.SysManager.TenantRequired);
                TenantConfig tenant = await _multiTenantConfigurationManager.FindTenant(tenantId.Value);
                if (tenant == null) throw new InvalidOperationException(global::App.SystemManager.Lang.SysManager.TenantInvalid);
            }
            await _backupScheduler.RunBackup(tenantId);
            return new RunBackupResponse();
        }
        /// <summary>
        /// The database target is the web server's connection string, or the tenant's own
        /// connection string in multi-tenant mode.
        /// </summary>
        [HttpPost("/api/RestoreDBFromLocalFile"), HttpPost("/api/RestoreDBFromLocalFile/{TenantId}")]
        public async Task<ActionResult<RestoreDBFromLocalFileResponse>> RestoreFromLocalFile([FromRoute()] Guid? tenantId, RestoreDBFromLocalFile request)
        {
            var connectionString = _webServerOptions.ConnectionString;
            if (_multiTenantConfigurationManager.MultiTenantMode)
            {
                if (tenantId == null) throw new InvalidOperationException(global::App.SystemManager.Lang.SysManager.TenantRequired);
                TenantConfig tenant = await _multiTenantConfigurationManager.FindTenant(tenantId.Value);
                if (tenant == null) throw new ArgumentException(global::App.SystemManager.Lang.SysManager.TenantInvalid);
                connectionString = tenant.ConnectionString;
            }
            // The backup folder comes from the stored settings, with Guid.Empty selecting the
            // legacy file.
            var backupSettings = _backupSettingsManager.Load(tenantId != null ? tenantId.Value : Guid.Empty);
            // Path.GetFileName keeps only the last path segment, so "sub\x.prbak" becomes
            // "x.prbak" and the file is always looked up directly inside OutputFolder.
            var fullUrl = Path.Combine(backupSettings.OutputFolder, Path.GetFileName(request.FileName));
            if (!System.IO.File.Exists(fullUrl)) throw new FileNotFoundException(fullUrl);
            await DoRestore(tenantId, fullUrl, request.Password, _webServerOptions.DatabaseProvider, connectionString, _pathLocator.WebServerPath, _pathLocator.InstallPath);
            return new RestoreDBFromLocalFileResponse();
        }
        /// <summary>
        /// DisableRequestSizeLimit lifts the request body size limit for this action so large
        /// backup uploads are accepted. The password arrives as the separate form field
        /// "restorePassword".
        /// </summary>
        [HttpPost("/api/RestoreDBFromRemoteFile"), HttpPost("/api/RestoreDBFromRemoteFile/{TenantId}")]
        [Microsoft.AspNetCore.Mvc.DisableRequestSizeLimit()]
        public async Task<ActionResult<RestoreDBFromRemoteFileResponse>> RestoreFromRemoteFile(IFormFile fileName, [FromRoute()] Guid? tenantId = null)
        {
            var password = this.Request.Form["restorePassword"];

            // Each upload gets its own temporary file named with a fresh GUID, so concurrent
            // uploads do not collide.
            var outputPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            if (fileName == null || fileName.Length == 0) return BadRequest(new Exception("File can not be empty"));
            // The extension comparison is ordinal and case-sensitive, so a file ending in ".PRBAK"
            // is rejected.
            if (!Path.GetExtension(fileName.FileName).Equals(".prbak")) return BadRequest(new Exception("Selected file is not valid backup file"));
            
            
            using (FileStream fs = new FileStream(outputPath, FileMode.Create))
            {
                fileName.CopyTo(fs);
            }
            string connectionString = _webServerOptions.ConnectionString;
            if (_multiTenantConfigurationManager.MultiTenantMode)
            {
                var tenant = await _multiTenantConfigurationManager.FindTenant(tenantId.Value);
                if (tenant == null) throw new ArgumentException(global::App.SystemManager.Lang.SysManager.TenantInvalid);
                connectionString = tenant.ConnectionString;
            }

            // The finally block deletes the temporary copy whether the restore succeeds or throws.
            try
            {
                await DoRestore(tenantId, outputPath, password, _webServerOptions.DatabaseProvider, connectionString, _pathLocator.WebServerPath, _pathLocator.InstallPath);
            }
            finally
            {
                System.IO.File.Delete(outputPath);
            }
            return new RestoreDBFromRemoteFileResponse();
        }

        /// <summary>
        /// Restores a backup document into the given database and into the tenant's upload folders.
        /// The web server service is stopped for the duration and restarted only if this method
        /// stopped it.
        /// </summary>
        private async Task DoRestore(Guid? tenantId, string pathToFile, string password, DatabaseProviderType databaseProvider, string connectionString, string webPath, string installPath)
        {
            var webService = _serviceManager.GetService(ServiceCategory.WebServer);
            // The running state is recorded so that the finally block restarts only a service that
            // was running before.
            var shouldStop = (await webService.GetStatus() == ServiceStatus.Running);
            if (shouldStop) await webService.Stop();
            try
            {
            // Clears pooled SqlClient connections, which would otherwise keep sessions open to the
            // database being restored.
            System.Data.SqlClient.SqlConnection.ClearAllPools();

            using (var doc = BackupDocument.OpenFile(pathToFile))
            {
                // The password is applied only when the document header declares an encryption
                // scheme.
                if (doc.Header.EncryptionScheme != BackupEncryptionScheme.None)
                {
                    doc.EncryptionParaphrase = password;
                }
                // Only the first SQLBack section is used. With none, the database step is skipped
                // and the upload folders are still restored.
                var sqlSection = doc.Sections.Where(a => a.Header.ContentType == BackupContentType.SQLBack).FirstOrDefault();
                try
                {
                    if (sqlSection != null)
                    {
                        var backupHelper = _databaseBackupFactory.GetBackupProvider(databaseProvider);
                        // The SQL section is extracted to the provider's restore path, and the
                        // first extracted file is taken as the database backup.
                        var tempPath = backupHelper.GetRestorePath(connectionString);
                        var restored = (sqlSection as FileBackupSection).RestoreFiles(tempPath);
                        if (restored.Length == 0) throw new InvalidOperationException(global::App.SystemManager.Lang.SysManager.NoDatabaseFound);
                        var bakFile = restored[0];

                        // RestoreDatabase receives true when the database already exists and false
                        // otherwise.
                        if (backupHelper.DatabaseExistsAsync(connectionString)) backupHelper.RestoreDatabase(connectionString, bakFile, true);
                        else backupHelper.RestoreDatabase(connectionString, bakFile, false);

                        // After a tenant restore, a disabled tenant is enabled and the tenant
                        // configuration is saved, but only when its database can be reached and
                        // holds at least one Customers row.
                        if (tenantId != null && tenantId.Value != Guid.Empty)
                        {
                            var tenant = await _multiTenantConfigurationManager.FindTenant(tenantId.Value);
                            if (!tenant.Enabled)
                            {
                                
                                using (var context = await _databaseLocator.LocateDatabase(tenantId.Value))
                                {
                                    if (context.Database.CanConnect())
                                    {
                                        if (context.Customers.Any())
                                        {
                                            tenant.Enabled = true;
                                            await _multiTenantConfigurationManager.Save();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Rethrows the innermost exception up to two levels deep. A wrapper around an
                    // inner exception around a root cause throws the root cause.
                    if (e.InnerException != null)
                    {
                        if (e.InnerException.InnerException != null) throw e.InnerException.InnerException;
                        else throw e.InnerException;
                    }
                    else throw e;
                }
                // The folder restores run only if the database step did not throw. Each
                // RestoreFolder call handles one upload type.
                RestoreFolder(doc, tenantId, UploadType.UserProfilePicture, BackupContentType.ProfileImages);
                RestoreFolder(doc, tenantId, UploadType.Map, BackupContentType.MapImages);
                RestoreFolder(doc, tenantId, UploadType.NotificationImage, BackupContentType.NotificationPictures);
                RestoreFolder(doc, tenantId, UploadType.NotificationSound, BackupContentType.NotificationSounds);
            }
            }
            finally
            {
                // The service is restarted even when the restore failed, as long as it was running
                // at the start.
                if (shouldStop) await webService.Start();
            }
        }
        private void RestoreFolder(BackupDocument doc, Guid? tenant, UploadType type, BackupContentType contentType)
        {
            // The upload folder is created if missing, so a section can be extracted into it; a
            // document without that section leaves the folder empty.
            var path = _pathLocator.GetUploadPath(tenant, type);
            if(!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            var userProfilePictures = doc.Sections.Where(a => a.Header.ContentType == contentType).FirstOrDefault();
            if (userProfilePictures != null) (userProfilePictures as FileBackupSection).RestoreFiles(path);
        }
        /// <summary>
        /// Reports the first fixed drive whose root path starts with "/run", where Linux commonly
        /// mounts removable media. Roots such as "C:\" never match, so Exists is false there.
        /// </summary>
        [HttpGet("/api/Backup/USB")]
        public ActionResult<QueryBackupDriveResponse> QueryBackupDrive()
        {
            var drive = DriveInfo.GetDrives().FirstOrDefault(e => e.DriveType == DriveType.Fixed && e.RootDirectory.FullName.StartsWith("/run"));
            if (drive == null) return new QueryBackupDriveResponse() { Exists = false };
            else return new QueryBackupDriveResponse() { Exists = true, Path = drive.RootDirectory.FullName };
        }
    }
}
