/*
 * Manages backups through the web API: it reads and writes backup settings as JSON files in the
 * system manager config folder, lists the .prbak files in the configured output folder, starts a
 * backup through the scheduler, and restores a backup from a file in that folder or from an
 * upload. In multi-tenant mode most endpoints first require a tenant id that resolves to a known
 * tenant, and the settings file is named after the tenant id; otherwise one shared Backup.settings
 * is used. Both restore endpoints end in DoRestore, which stops the web server while the database
 * and upload folders are rewritten.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using App.SystemManager.Authorization;
using App.SystemManager.Lang;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using ProtectorNet.Backups.Backup;
using ProtectorNet.Backups.Backup.Database;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Native.Abstract;
using ProtectorNet.Native.Abstract.Services;

namespace App.SystemManager.Controllers
{
    /// <summary>
    /// Every action below needs an authenticated caller; the attribute covers the whole controller,
    /// including the restore endpoints that overwrite the database.
    /// </summary>
    [Authorize]
    public class BackupService : SystemManagerBaseController
    {
        /// <summary>
        /// Says whether the server runs multi-tenant and resolves tenant ids; each action branches
        /// on this before touching files.
        /// </summary>
        private readonly IMultiTenantConfigurationManager _multiTenantConfigurationManager;
        /// <summary>
        /// Loads stored settings by tenant id (Guid.Empty for the single instance) and checks
        /// folder write access.
        /// </summary>
        private readonly BackupSettingsManager _backupSettingsManager;
        /// <summary>
        /// Told to rebuild its schedule after settings are saved, and runs the manual backup.
        /// </summary>
        private readonly BackupScheduler _backupScheduler;
        /// <summary>
        /// Gives the single-instance connection string and the database provider type used when
        /// restoring.
        /// </summary>
        private readonly WebServerOptions _webServerOptions;
        /// <summary>
        /// Gives the config, web server, install, recording server and per-tenant upload folders.
        /// </summary>
        private readonly IPathLocator _pathLocator;
        /// <summary>
        /// Picks the database-specific restore helper by provider type.
        /// </summary>
        private readonly IDatabaseBackupFactory _databaseBackupFactory;
        /// <summary>
        /// Used only to stop and restart the web server around a restore.
        /// </summary>
        private readonly IServiceManager _serviceManager;
        /// <summary>
        /// Opens a tenant's database context, used after a restore to decide whether to re-enable
        /// the tenant.
        /// </summary>
        private readonly ITenantDatabaseLocator _databaseLocator;

        public BackupService(
            BackupScheduler backupScheduler,
            BackupSettingsManager backupSettingsManager,
            IMultiTenantConfigurationManager multiTenantConfigurationManager,
            WebServerOptions webServerOptions,
            IPathLocator pathLocator,
            IDatabaseBackupFactory databaseBackupFactory,
            IServiceManager serviceManager,
            ITenantDatabaseLocator databaseLocator)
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

        [HttpGet]
        [Route("/api/BackupSettings")]
        [Route("/api/BackupSettings/{TenantId}")]
        public async Task<BackupSettingsResponse> QueryBackupSettings([FromRoute]Guid? tenantId)
        {
            // Single-instance default; it is swapped for the tenant's own file only in
            // multi-tenant mode, so a tenant id passed in single-tenant mode is ignored here.
            string backupSettings = "Backup.settings";

            if(_multiTenantConfigurationManager.MultiTenantMode)
            {
                // A missing or unknown tenant is an error rather than a fallback to the shared
                // file.
                if (!tenantId.HasValue)
                    throw new InvalidOperationException(SysManager.TenantRequired);

                var tenant = await _multiTenantConfigurationManager.FindTenant(tenantId.Value);
                if (tenant == null)
                    throw new InvalidOperationException(SysManager.TenantInvalid);

                backupSettings = $"{tenant.Id}.settings";
            }

            var pathToConfig = Path.Combine(_pathLocator.SysManagerConfigPath, backupSettings);

            // With no saved file yet, defaults are returned so the settings form still has values:
            // everything backed up and compressed, old backups removed after 7 days, no
            // encryption; schedule fields and output folder keep their type defaults.
            if(!System.IO.File.Exists(pathToConfig))
            {
                return new BackupSettingsResponse
                {
                    AutomaticallyRemoveBackupsOlderThenInterval = 7,
                    AutomaticallyRemoveBackupsOlderThenXDays = true,
                    BackupDatabase = true,
                    BackupUserProfilePictures = true,
                    BackupMapPictures = true,
                    BackupNotificationSounds = true,
                    BackupNotificationPictures = true,
                    BackupCardImages = true,
                    BackupRecordingConfig = true,
                    CompressBackup = true,
                    EncryptBackup = false,
                    EncryptedBackupParaphrase = null
                };
            }

            // FileShare.Read lets other readers open the file at the same time, while a concurrent
            // SaveBackupSettings, which asks for no sharing, cannot open it while this is held.
            using (var fs = new FileStream(pathToConfig, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using (var reader = new StreamReader(fs))
                {
                    var serializer = new JsonSerializer();
                    
                    var settings = (BackupRunnerSettings)serializer.Deserialize(reader, typeof(BackupRunnerSettings));

                    // A file holding only JSON null deserializes to null; the same defaults as for
                    // a missing file are returned.
                    if (settings == null)
                    {
                        return new BackupSettingsResponse
                        {
                            AutomaticallyRemoveBackupsOlderThenInterval = 7,
                            AutomaticallyRemoveBackupsOlderThenXDays = true,
                            BackupDatabase = true,
                            BackupUserProfilePictures = true,
                            BackupMapPictures =  true,
                            BackupNotificationPictures = true,
                            BackupNotificationSounds = true,
                            BackupCardImages = true,
                            BackupRecordingConfig = true,
                            CompressBackup = true,
                            EncryptBackup = false,
                            EncryptedBackupParaphrase = null
                        };
                    }

                    // Settings-only fields such as Username, TenantId and OutputFileName are left
                    // out of the response.
                    var response = new BackupSettingsResponse
                    {
                        AutomaticallyRemoveBackupsOlderThenInterval = settings.AutomaticallyRemoveBackupsOlderThenInterval,
                        AutomaticallyRemoveBackupsOlderThenXDays = settings.AutomaticallyRemoveBackupsOlderThenXDays,
                        BackupDatabase = settings.BackupDatabase,
                        BackupInterval = settings.BackupInterval,
                        BackupUserProfilePictures = settings.BackupUserProfilePictures,
                        BackupMapPictures = settings.BackupMapPictures,
                        BackupNotificationPictures = settings.BackupNotificationPictures,
                        BackupNotificationSounds = settings.BackupNotificationSounds,
                        BackupCardImages = settings.BackupCardImages,
                        BackupRecordingConfig = settings.BackupRecordingConfig,
                        CompressBackup = settings.CompressBackup,
                        EncryptBackup = settings.EncryptBackup,
                        EncryptedBackupParaphrase = settings.EncryptedBackupParaphrase,
                        MonthlyDayOfMonth = settings.MonthlyDayOfMonth,
                        OutputFolder = settings.OutputFolder,
                    };
                    // Formatted as a 12-hour clock with an AM/PM designator, so the client
                    // receives text rather than a DateTime.
                    response.SelectedTime = settings.SelectedTime == null ? null : settings.SelectedTime.Value.ToString("hh:mm:ss tt");

                    response.WeeklyDayOfWeek = settings.WeeklyDayOfWeek;
                    return response;
                }
            }
        }

        [HttpGet]
        [Route("/api/AvailableBackupFiles")]
        [Route("/api/AvailableBackupFiles/{id}")]
        public object QueryAvailableBackupFiles([FromRoute]Guid? id)
        {
            // Guid.Empty stands for the single-instance settings when no id is in the route.
            var tenantId = Guid.Empty;
            if (id.HasValue)
                tenantId = id.Value;
            var runnerSettings = _backupSettingsManager.Load(tenantId);
            // No stored settings means no list, not an error.
            if (runnerSettings == null)
                return new AvailableBackupFilesResponse();
            // A missing file-name prefix is filled with the same defaults SaveBackupSettings
            // writes, so the pattern below matches files it produced; this changes only the loaded
            // copy, nothing is saved.
            if (!id.HasValue && (string.IsNullOrEmpty(runnerSettings.OutputFileName) || runnerSettings.OutputFileName.Length == 0))
                runnerSettings.OutputFileName = $"{Vendor.SQLDatabase}_";
            if (id.HasValue && string.IsNullOrEmpty(runnerSettings.OutputFileName))
                runnerSettings.OutputFileName = $"{tenantId.ToString().Replace(" ", "")}_";

            // A missing output folder returns an empty list instead of letting GetFiles throw.
            if (!System.IO.Directory.Exists(runnerSettings.OutputFolder))
                return new AvailableBackupFilesResponse();
            var backupFiles = new List<BackupFileDesription>();
            // The name must be the escaped prefix followed by exactly 14 digits and .prbak;
            // escaping keeps characters in the prefix from acting as regex syntax, so other
            // tenants' or foreign files in a shared folder are skipped.
            var namePatternRegex = new System.Text.RegularExpressions.Regex(
                $"^{System.Text.RegularExpressions.Regex.Escape(runnerSettings.OutputFileName)}" + "[0-9]{14}\\.prbak$");
            // The "*.prbak" filter only narrows the listing; the regex above is what decides.
            foreach (var file in System.IO.Directory.GetFiles(runnerSettings.OutputFolder, "*.prbak"))
            {
                if (!namePatternRegex.IsMatch(System.IO.Path.GetFileName(file)))
                    continue;

                var name = System.IO.Path.GetFileNameWithoutExtension(file);
                
                //must have _
                if (!name.Contains("_"))
                    continue;

                // The 14 digits sit after the last underscore; with a prefix ending in "_" that is
                // the character right after it.
                var startIndex = name.LastIndexOf('_') + 1;
                // Already guaranteed by the regex, kept as a second check before parsing.
                if (!name.Substring(startIndex, 14).All(c => c >= '0' && c <= '9'))
                    continue;

                // Digits are read as year (4), month, day, hour, minute and second (2 each);
                // digits that form no valid time make the DateTime constructor throw, failing the
                // whole request.
                int year = int.Parse(name.Substring(startIndex, 4));
                int month = int.Parse(name.Substring(startIndex + 4, 2));
                int day = int.Parse(name.Substring(startIndex + 6, 2));
                int hour = int.Parse(name.Substring(startIndex + 8, 2));
                int minute = int.Parse(name.Substring(startIndex + 10, 2));
                int second = int.Parse(name.Substring(startIndex + 12, 2));

                // DateRaw is taken from the name, not the file's timestamps, so copying a file
                // does not change its listed time.
                backupFiles.Add(new BackupFileDesription
                {
                    DateRaw = new DateTime(year, month, day, hour, minute, second),
                    Path = file,
                    Name = System.IO.Path.GetFileName(file),
                    Size = new FileInfo(file).Length
                });
            }

            // Newest first; ties keep no particular order beyond what OrderByDescending gives.
            var orderedCollection = backupFiles.OrderByDescending(a => a.DateRaw);

            return new AvailableBackupFilesResponse(orderedCollection);
        }

      
        [HttpPost]
        [Route("/api/BackupSettings")]
        [Route("/api/BackupSettings/{TenantId}")]
        public async Task<UpdateBackupSettingsResponse> SaveBackupSettings(
            [FromForm] UpdateBackupSettings request,
            [FromRoute] Guid? tenantId = null)
        {
            // Same naming rule as QueryBackupSettings, so the file written here is the one it
            // reads back.
            string backupSettings = "Backup.settings";
            // Backup file-name prefix for the single instance; QueryAvailableBackupFiles builds
            // its match pattern from this stored prefix.
            string outputName = $"{Vendor.SQLDatabase}_";

            if (_multiTenantConfigurationManager.MultiTenantMode)
            {
                if (!tenantId.HasValue)
                    throw new InvalidOperationException(SysManager.TenantRequired);

                var tenant = await _multiTenantConfigurationManager.FindTenant(tenantId.Value);
                if (tenant == null)
                    throw new InvalidOperationException(SysManager.TenantInvalid);

                backupSettings = $"{tenant.Id}.settings";
                // Spaces are stripped from the tenant name so the prefix has none.
                outputName = $"{tenant.Name.Replace(" ", "")}_";
            }

            // Checked before the settings file is opened, so a refused folder leaves the existing
            // settings untouched.
            var permission = _backupSettingsManager.DirectoryHasWritePermission(request.OutputFolder);
            if (!permission)
            {
                throw new InvalidOperationException(SysManager.NoWritePermissions);
            }

            // FileMode.Create below truncates any existing file, so every stored field is replaced
            // by the request's values.
            var pathToConfig = Path.Combine(_pathLocator.SysManagerConfigPath, backupSettings);

            using (var fs = new FileStream(pathToConfig, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                // BackupInterval is marked Required on the request, and .Value here throws if it
                // still arrives null; TenantId stores the route value even in single-tenant mode.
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
                    BackupCardImages = request.BackupCardImages,
                    BackupRecordingConfig = request.BackupRecordingConfig,
                    CompressBackup = request.CompressBackup,
                    EncryptBackup = request.EncryptBackup,
                    EncryptedBackupParaphrase = request.EncryptedBackupParaphrase,
                    MonthlyDayOfMonth = request.MonthlyDayOfMonth,
                    OutputFileName = outputName,
                    OutputFolder = request.OutputFolder,
                    SelectedTime = request.SelectedTime,
                    WeeklyDayOfWeek = request.WeeklyDayOfWeek,
                    Username = ""
                };

                // Disposing the writer flushes the JSON before the stream closes; the scheduler
                // calls below run after the file is complete.
                using (var writer = new StreamWriter(fs))
                {
                    var serializer = new JsonSerializer();
                    serializer.Serialize(writer, brs, typeof(BackupRunnerSettings));
                }
            }
            // tell backup scheduler that settings have been updated
            _backupScheduler.UpdateBackupWarning();
            // The scheduler is keyed by tenant id, with Guid.Empty for the single instance,
            // matching the Load calls elsewhere.
            _backupScheduler.UpdateBackupSchedule(tenantId.HasValue ? tenantId.Value : Guid.Empty);

            return new UpdateBackupSettingsResponse();
        }

        [HttpPost]
        [Route("/api/BackupSettings/DoBackup")]
        [Route("/api/BackupSettings/DoBackup/{TenantId}")]
        public async Task<RunBackupResponse> PerformBackup([FromRoute] Guid? tenantId = null)
        {
            // Same tenant checks as the settings endpoints; the tenant itself is not used further,
            // only validated.
            if (_multiTenantConfigurationManager.MultiTenantMode)
            {
                if (!tenantId.HasValue)
                    throw new InvalidOperationException(SysManager.TenantRequired);

                var tenant = await _multiTenantConfigurationManager.FindTenant(tenantId.Value);
                if (tenant == null)
                    throw new InvalidOperationException(SysManager.TenantInvalid);
            }
            // The id is passed through as given (possibly null); the second argument is true for
            // this manual run.
            await _backupScheduler.RunBackup(tenantId, true);

            return new RunBackupResponse();
        }

        [HttpPost]
        [Route("/api/RestoreDBFromLocalFile")]
        [Route("/api/RestoreDBFromLocalFile/{TenantId}")]
        public async Task<ActionResult<RestoreDBFromLocalFileResponse>> RestoreFromLocalFile([FromRoute] Guid? tenantId, RestoreDBFromLocalFile request)
        {
            // Restores the single instance's database unless a tenant overrides it below.
            var connectionString = _webServerOptions.ConnectionString;
            if (_multiTenantConfigurationManager.MultiTenantMode)
            {
                if (!tenantId.HasValue)
                    throw new InvalidOperationException(SysManager.TenantRequired);
                var tenant = await _multiTenantConfigurationManager.FindTenant(tenantId.Value);
                if (tenant == null)
                    throw new ArgumentException(SysManager.TenantInvalid);
                connectionString = tenant.ConnectionString;
            }
            // The backup folder comes from the stored settings, Guid.Empty meaning the single
            // instance.
            var backupSettings = _backupSettingsManager.Load(tenantId ?? Guid.Empty);

            // Only the file-name part of the request is kept, so a path in FileName cannot point
            // outside the configured output folder.
            var fullUrl = Path.Combine(backupSettings.OutputFolder, Path.GetFileName(request.FileName));

            if (!System.IO.File.Exists(fullUrl))
                throw new FileNotFoundException(fullUrl);

            // The password is only used if the backup header says it is encrypted.
            await DoRestore(tenantId, fullUrl, request.Password, _webServerOptions.DatabaseProvider, connectionString, _pathLocator.WebServerPath, _pathLocator.InstallPath);

            return new RestoreDBFromLocalFileResponse();
        }

        [HttpPost]
        [Route("/api/RestoreDBFromRemoteFile")]
        [Route("/api/RestoreDBFromRemoteFile/{TenantId}")]
        [DisableRequestSizeLimit]
        public async Task<ActionResult<RestoreDBFromRemoteFileResponse>> RestoreFromRemoteFile(IFormFile fileName, [FromRoute]Guid? tenantId = null)
        {
            // The password comes from a separate form field of the same multipart request as the
            // file.
            var password = Request.Form["restorePassword"];

            // A random name in the temp folder keeps concurrent uploads from overwriting each
            // other.
            var outputPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

            if (fileName == null || fileName.Length == 0)
                return new BadRequestObjectResult(new Exception("File can not be empty"));

            // The comparison is ordinal, so an upper-case ".PRBAK" extension is rejected.
            if (!Path.GetExtension(fileName.FileName).Equals(".prbak"))
                return new BadRequestObjectResult(new Exception("Selected file is not valid backup file"));

            // The upload is copied to disk first because DoRestore opens the backup by path.
            using (var fs = new FileStream(outputPath, FileMode.Create))
            {                
                await fileName.CopyToAsync(fs);
            }

            // Tenant lookup and restore both sit inside try, so the temp copy is deleted whether
            // they succeed or throw.
            try
            {
                var connectionString = _webServerOptions.ConnectionString;
                if (_multiTenantConfigurationManager.MultiTenantMode)
                {
                    var tenant = await _multiTenantConfigurationManager.FindTenant(tenantId.Value);
                    if (tenant == null)
                        throw new ArgumentException(SysManager.TenantInvalid);
                    connectionString = tenant.ConnectionString;
                }

                await DoRestore(tenantId, outputPath, password, _webServerOptions.DatabaseProvider, connectionString, _pathLocator.WebServerPath, _pathLocator.InstallPath);
            }
            finally
            {
                // File.Delete does not throw when the file is already gone.
                System.IO.File.Delete(outputPath);
            }

            return new RestoreDBFromRemoteFileResponse();
        }

        [HttpGet]
        [Route("/api/Backup/USB")]
        public ActionResult<QueryBackupDriveResponse> QueryBackupDrive()
        {
            // find a fixed drive mounted under /run
            var rpi = System.IO.DriveInfo.GetDrives().FirstOrDefault(e => e.DriveType == DriveType.Fixed && e.RootDirectory.FullName.StartsWith("/run"));

            if (rpi == null)
                return new QueryBackupDriveResponse
                {
                    Exists = false
                };
            return new QueryBackupDriveResponse
            {
                Exists = true,
                Path = rpi.RootDirectory.FullName
            };
        }

        private async Task DoRestore(Guid? tenantId, string pathToFile, string password, DatabaseProviderType databaseProvider, string connectionString, string webPath, string installPath)
        {
            // The web server is stopped only if it was running, and restarted in finally only in
            // that case, so a stopped server stays stopped after the restore.
            var webService = _serviceManager.GetService(ServiceCategory.WebServer);

            var shouldStop = await webService.GetStatus() == ServiceStatus.Running;
            if (shouldStop)
                await webService.Stop();
            try
            {
           
            //we must do this otherwise SQL server has filestream restore still holding add certain files
            System.Data.SqlClient.SqlConnection.ClearAllPools();

            // Disposing the document at the end releases the backup file, which
            // RestoreFromRemoteFile then deletes.
            using (var doc = BackupDocument.OpenFile(pathToFile))
            {
                //decrypt if needed
                if (doc.Header.EncryptionScheme != BackupEncryptionScheme.None)
                {
                    // The password is set before any section is read, since section contents are
                    // only read after this point.
                    doc.EncryptionParaphrase = password;
                }

                // Only the first SQL database section is restored; a backup without one skips the
                // database step and still restores the file folders below.
                var sqlSection = doc.Sections.Where(a => a.Header.ContentType == BackupContentType.SQLDatabase).FirstOrDefault();
                try
                {
                    if (sqlSection != null)
                    {
                        var backupHelper = _databaseBackupFactory.GetBackupProvider(databaseProvider);
                        // The provider chooses the folder the database server can read the backup
                        // file from.
                        var tempPath = backupHelper.GetRestorePath(connectionString);

                        // Any files after the first are extracted but not used.
                        var restored = ((FileBackupSection)sqlSection).RestoreFiles(tempPath);
                        //lets see what database
                        if (restored.Length == 0)
                            throw new InvalidOperationException(Lang.SysManager.NoDatabaseFound);

                        //database name is always same in this section
                        var bakFile = restored[0];
                        // True is passed when the database already exists and false when it does
                        // not, letting the helper choose between replacing and creating it.
                        if (backupHelper.DatabaseExistsAsync(connectionString))
                            backupHelper.RestoreDatabase(connectionString, bakFile, true);
                        else
                        {
                            backupHelper.RestoreDatabase(connectionString, bakFile, false);
                        }

                        // After a tenant restore a disabled tenant is switched back on only if its
                        // restored database connects and holds at least one customer.
                        if (tenantId.HasValue && tenantId.Value != Guid.Empty)
                        {
                            var tenant = await _multiTenantConfigurationManager.FindTenant(tenantId.Value);

                            if (!tenant.Enabled)
                            {
                                using (var context = await _databaseLocator.LocateDatabase(tenantId.Value))
                                {
                                    //every tenant MUST have a location - so check for it and then enable tenant
                                    if (context.Database.CanConnect() && context.Customers.Any())
                                    {
                                        tenant.Enabled = true;
                                        // Saves the tenant configuration so the enabled flag
                                        // persists.
                                        await _multiTenantConfigurationManager.Save();
                                    } 
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Rethrows the innermost exception, up to two levels down, so callers see the
                    // database error rather than its wrappers; only the database step is
                    // unwrapped, folder restores below throw as they are.
                    if (e.InnerException != null)
                    {
                        if (e.InnerException.InnerException != null)
                            throw (e.InnerException.InnerException);
                        throw e.InnerException;
                    }
                    throw e;
                }

                //Profile Images
                RestoreFolder(doc, tenantId, UploadType.UserProfilePicture, BackupContentType.ProfileImages);
                //MapImages
                RestoreFolder(doc, tenantId, UploadType.Map, BackupContentType.MapImages);
                //Notifications Pictures
                RestoreFolder(doc, tenantId, UploadType.NotificationImage, BackupContentType.NotificationsPicture);
                //Notification Audio
                RestoreFolder(doc, tenantId, UploadType.NotificationSound, BackupContentType.NotificationSounds);
                //Cards Images
                RestoreFolder(doc, tenantId, UploadType.CardTemplate, BackupContentType.CardImages);

                //recording config files
                RestoreFolder(doc, tenantId, _pathLocator.RecordingServerPath, BackupContentType.RecordingConfigFiles);

                // Recording certificates and presets go to the same recording server folder as the
                // config files, not a per-tenant upload folder.
                RestoreFolder(doc, tenantId, _pathLocator.RecordingServerPath, BackupContentType.RecordingCertificateFiles);

                RestoreFolder(doc, tenantId, _pathLocator.RecordingServerPath, BackupContentType.RecordingPresetFiles);
            }
            }
            finally
            {
                // Runs even when the restore throws, so a server stopped above is always started
                // again.
                if (shouldStop)
                    await webService.Start();
            }
        }

        /// <summary>
        /// Maps an upload category to the tenant's upload folder, then restores into it.
        /// </summary>
        private void RestoreFolder(BackupDocument doc, Guid? tenant, UploadType type, BackupContentType contentType)
            => RestoreFolder(doc, tenant, _pathLocator.GetUploadPath(tenant, type), contentType);

        private void RestoreFolder(BackupDocument doc, Guid? tenant, string path, BackupContentType contentType)
        {
            // The folder is created even when the backup has no matching section, so later uploads
            // find it present.
            if (!System.IO.Directory.Exists(path))
                System.IO.Directory.CreateDirectory(path);

            // Only the first section of the content type is restored; files from it are written
            // into path, replacing or adding to what is there as the section decides.
            var backupUserSection = doc.Sections.Where(a => a.Header.ContentType == contentType).FirstOrDefault();
            if (backupUserSection != null)
            {
                ((FileBackupSection)backupUserSection).RestoreFiles(path);
            }
        }
    }

    /// <summary>
    /// Represents the JSON content to be returned from the "api/BackupSettings" API.
    /// </summary>
    public class BackupSettingsResponse
    {
        public bool BackupDatabase { get; set; }

        public bool BackupUserProfilePictures { get; set; }

        public bool BackupMapPictures { get; set; }

        public bool BackupNotificationPictures { get; set; }

        public bool BackupNotificationSounds { get; set; }

        public bool BackupCardImages { get; set; }

        public bool BackupRecordingConfig { get; set; }

        public bool CompressBackup { get; set; }

        public bool AutomaticallyRemoveBackupsOlderThenXDays { get; set; }

        public int AutomaticallyRemoveBackupsOlderThenInterval { get; set; }

        public bool EncryptBackup { get; set; }

        public string EncryptedBackupParaphrase { get; set; }

        public string OutputFolder { get; set; }

        public BackupIntervalMode BackupInterval { get; set; }

        public DayOfWeek? WeeklyDayOfWeek { get; set; }

        public int MonthlyDayOfMonth { get; set; }

        public string SelectedTime { get; set; }
    }

    /// <summary>
    /// Represents the JSON content sent to the "api/backupSettings" API.
    /// </summary>
    public class UpdateBackupSettings
    {
        public bool BackupDatabase { get; set; }

        public bool BackupUserProfilePictures { get; set; }

        public bool BackupMapPictures { get; set; }

        public bool BackupNotificationPictures { get; set; }

        public bool BackupCardImages { get; set; }

        public bool BackupNotificationSounds { get; set; }

        public bool BackupRecordingConfig { get; set; }

        public bool CompressBackup { get; set; }

        public bool AutomaticallyRemoveBackupsOlderThenXDays { get; set; }

        public int AutomaticallyRemoveBackupsOlderThenInterval { get; set; }

        public bool EncryptBackup { get; set; }

        public string EncryptedBackupParaphrase { get; set; }

        [Required]
        public string OutputFolder { get; set; }

        [Required]
        public BackupIntervalMode? BackupInterval { get; set; }

        /// <summary>
        /// Used when BackupInterval == Weekly.
        /// </summary>
        public DayOfWeek? WeeklyDayOfWeek { get; set; }

        /// <summary>
        /// Used when BackupInterval == Monthly.
        /// </summary>
        public int MonthlyDayOfMonth { get; set; }

        public DateTime? SelectedTime { get; set; }
    }
}
