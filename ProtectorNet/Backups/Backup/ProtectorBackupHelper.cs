/*
 * Builds one backup archive for a tenant from the chosen settings. PerformBackup first checks that
 * no backup or restore is flagged as running and that the tenant exists. It then creates a
 * document carrying the scheme and passphrase choices. Next it adds file sections in a fixed
 * order: the database dump, each existing upload folder, and the recording service files. Finally
 * it returns the archive as text, or writes it to a file and returns the path; everything must
 * happen before the document is disposed at the end of PerformBackup.
 */
using Ionic.Zlib;
using Microsoft.Extensions.Logging;
using ProtectorNet.Backups.Backup.Database;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Lang;
using ProtectorNet.Native.Abstract;
using System.Reflection;

namespace ProtectorNet.Backups.Backup
{
    /// <summary>
    /// Takes a tenant manager, a database provider factory and a path locator through its
    /// constructor, and holds no per-call state apart from the static flags.
    /// </summary>
    public class ProtectorBackupHelper
    {
        private readonly ILogger<ProtectorBackupHelper> _log;
        private readonly IDatabaseBackupFactory _databaseBackupFactory;
        private readonly IPathLocator _pathLocator;
        private readonly IMultiTenantConfigurationManager _multiTenantConfigurationManager;
        /// <summary>
        /// Static, so these flags are shared by every instance in the process.
        /// </summary>
        private static readonly HashSet<Guid> backupsRunning = new HashSet<Guid>();
        private static bool restoreRunning;
        private static readonly object backupLock = new object();

        public ProtectorBackupHelper(IMultiTenantConfigurationManager multiTenantConfigurationManager, 
            ILogger<ProtectorBackupHelper> log, 
            IDatabaseBackupFactory databaseBackupFactory,
            IPathLocator pathLocator)
        {
            _log = log;
            _databaseBackupFactory = databaseBackupFactory;
            _pathLocator = pathLocator;
            _multiTenantConfigurationManager = multiTenantConfigurationManager;
        }


        /// <summary>
        /// Performs a trusted backup based off backup settings
        /// </summary>
        /// <param name="backupSettings"></param>
        /// <param name="tenantId"></param>
        /// <param name="databaseProvider"></param>
        /// <param name="databaseConnectionString"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="InvalidOperationException"></exception>
        public string PerformBackup(IBackupSettings backupSettings, 
            Guid tenantId,
            DatabaseProviderType databaseProvider,
            string databaseConnectionString,
            bool createFile)
        {            
            // Both checks run before any work, so a blocked call fails at once with
            // InvalidOperationException.
            lock (backupLock)
            {
                if (backupsRunning.Contains(tenantId)) throw new InvalidOperationException("Backup Already Running");
                if (restoreRunning) throw new InvalidOperationException("Cannot Perform a Backup while a restore is running");
                backupsRunning.Add(tenantId);
            }
            try
            {
            // The connection string is required only when the database is included.
            if (backupSettings.BackupDatabase && string.IsNullOrEmpty(databaseConnectionString))
            {
                throw new ArgumentNullException(nameof(databaseConnectionString));
            }

            // An unknown tenant stops the backup before any document or file is created.
            var tenant = _multiTenantConfigurationManager.FindTenant(tenantId);

            if (tenant == null)
            {
                throw new InvalidOperationException("Tenant Does Not Exist");
            }

            //create a new backup document
            using (BackupDocument backupDocument = BackupDocument.CreateNew(Assembly.GetExecutingAssembly()
                .GetName()
                .Version!,
                
                backupSettings.CompressBackup ? BackupCompressionScheme.StandardCompression : BackupCompressionScheme.NoCompression,

                backupSettings.EncryptBackup ? BackupEncryptionScheme.StandardEncyption : BackupEncryptionScheme.NoEncryption,

                backupSettings.EncryptBackup ? backupSettings.EncryptedBackupParaphrase : null,
                
                DateTime.Now))

            {
                #region Backup Database

                // The document above records this assembly's version and the local time, and it
                // gets the passphrase only when EncryptBackup is set. The provider is resolved
                // only when the database is included.
                IDatabaseBackupProvider backupProvider = null!;
                if (backupSettings.BackupDatabase)
                {
                    string backupFile = null;

                    backupProvider = _databaseBackupFactory.GetBackupProvider(databaseProvider);
                    // The provider returns the path of a dump file; its length is read below, so
                    // the file must still exist at that point.
                    backupFile = backupProvider.BackupDatabase(tenantId, databaseConnectionString);

                    // The dump becomes the first section, typed SQLBack.
                    var fileSection = FileBackupSection.CreateNew(backupDocument, BackupContentType.SQLBack, BackupSectionOptions.None, backupFile);
                    backupDocument.AddSection(fileSection);

                    _log.LogInformation("Successfully backed up database {0} bytes", new FileInfo(backupFile).Length);
                }
                else _log.LogInformation("Skipped backing up database.");
                #endregion

                #region Backup User Profile Pictures
                // Each upload category is added only when its flag is set and the tenant's folder
                // exists; a missing folder is logged as skipped, not raised as an error.
                if (backupSettings.BackupUserProfilePictures && Directory.Exists(_pathLocator.GetUploadPath(tenantId, UploadType.UserProfilePicture)))
                {
                    var fileSection = FileBackupSection.CreateNew(backupDocument, BackupContentType.ProfileImages, BackupSectionOptions.None, _pathLocator.GetUploadPath(tenantId, UploadType.UserProfilePicture));
                    backupDocument.AddSection(fileSection);

                    _log.LogInformation("Successfully backed up profile picture(s).");

                }
                else _log.LogInformation("Skipped backing up profile picture(s).");
                #endregion

                #region Maps
                if (backupSettings.BackupMapPictures && Directory.Exists(_pathLocator.GetUploadPath(tenantId, UploadType.Map)))
                {
                    var fileSection = FileBackupSection.CreateNew(backupDocument, BackupContentType.MapImages, BackupSectionOptions.None, _pathLocator.GetUploadPath(tenantId, UploadType.Map));
                    backupDocument.AddSection(fileSection);

                    _log.LogInformation("Successfully backed up map image(s).");

                }
                else _log.LogInformation("Skipped backing up map images(s).");
                #endregion

                #region notification images
                if (backupSettings.BackupNotificationPictures && Directory.Exists(_pathLocator.GetUploadPath(tenantId, UploadType.NotificationImage)))
                {
                    var fileSection = FileBackupSection.CreateNew(backupDocument, BackupContentType.NotificationPictures, BackupSectionOptions.None, _pathLocator.GetUploadPath(tenantId, UploadType.NotificationImage));
                    backupDocument.AddSection(fileSection);

                    _log.LogInformation("Successfully backed up notification image(s).");

                }
                else _log.LogInformation("Skipped backing up notification image(s).");
                #endregion

                #region notification sounds
                if (backupSettings.BackupNotificationSounds && Directory.Exists(_pathLocator.GetUploadPath(tenantId, UploadType.NotificationSound)))
                {
                    var fileSection = FileBackupSection.CreateNew(backupDocument, BackupContentType.NotificationSounds, BackupSectionOptions.None, _pathLocator.GetUploadPath(tenantId, UploadType.NotificationSound));
                    backupDocument.AddSection(fileSection);

                    _log.LogInformation("Successfully backed up notification sound(s).");

                }
                else _log.LogInformation("Skipped backing up notification sound(s).");

                #endregion

                #region card images
                if (backupSettings.BackupCardImages && Directory.Exists(_pathLocator.GetUploadPath(tenantId, UploadType.CardTemplate)))
                {
                    var fileSection = FileBackupSection.CreateNew(backupDocument, BackupContentType.CardImages, BackupSectionOptions.None, _pathLocator.GetUploadPath(tenantId, UploadType.CardTemplate));
                    backupDocument.AddSection(fileSection);

                    _log.LogInformation("Successfully backed up card template image(s).");

                }
                else _log.LogInformation("Skipped backing up card template images(s).");

                #endregion

                #region recording service config
                // Only the folder is checked. The three fixed files config.json, recordings.db and
                // server.key each become a separate section with its own content type.
                if (backupSettings.BackupRecordingConfig && Directory.Exists(_pathLocator.RecordingServerPath))
                {
                    // These paths come from the recording server folder, not from a
                    // tenant-specific path.
                    var configFileSection = FileBackupSection.CreateNew(backupDocument, 
                        BackupContentType.RecordingConfig, 
                        BackupSectionOptions.None,
                        Path.Combine(_pathLocator.RecordingServerPath, "config.json"));

                    backupDocument.AddSection(configFileSection);

                    var recordingDbSection = FileBackupSection.CreateNew(backupDocument,
                       BackupContentType.RecordingDatabase,
                       BackupSectionOptions.None,
                       Path.Combine(_pathLocator.RecordingServerPath, "recordings.db"));

                    backupDocument.AddSection(recordingDbSection);



                    var serverKey = FileBackupSection.CreateNew(backupDocument,
                       BackupContentType.RecordingKey,
                       BackupSectionOptions.None,
                       Path.Combine(_pathLocator.RecordingServerPath, "server.key"));

                    backupDocument.AddSection(serverKey);

                    _log.LogInformation("Successfully backed up recording config");
                }
                else _log.LogInformation("Skipped backing up recording config");


                #endregion



                // This writes back into the caller's settings object and runs even when no file
                // will be written, so the output folder exists after any call.
                if (backupSettings.OutputFolder == null) backupSettings.OutputFolder = Environment.CurrentDirectory;
                if (!Directory.Exists(backupSettings.OutputFolder)) Directory.CreateDirectory(backupSettings.OutputFolder);

                // Without a file, the whole archive comes back from GetByteString, and the file
                // naming below is skipped.
                if (!createFile) return backupDocument.GetByteString();

                string outputFile = null;
                // Default name prefix; a non-null OutputFileName replaces it.
                string fileName = Vendor.SQLDatabase + "_";
                if (backupSettings.OutputFileName != null) fileName = backupSettings.OutputFileName;
                // With auto-naming on and OutputFileName set to nightly_, the name is nightly_
                // followed by a 14-digit local stamp from year to second, then .prbak. With
                // auto-naming off, OutputFileName alone is the name, and Path.Combine throws when
                // it is null. The stamp is taken separately from the document's own time, so the
                // two may differ by seconds.
                outputFile = Path.Combine(backupSettings.OutputFolder, backupSettings.AutoGenerateOutputFileName == true ? fileName + DateTime.Now.ToString("yyyyMMddHHmmss") + ".prbak" : backupSettings.OutputFileName);

                // Written inside the using block, while the streams the sections registered with
                // the document are still open.
                backupDocument.WriteFile(outputFile);

                _log.LogInformation("Saved Odyssey backup to {0}", outputFile);


                // Callers get a path when a file is written, and the archive text otherwise.
                return outputFile;
            }
            }
            finally
            {
                lock (backupLock) backupsRunning.Remove(tenantId);
            }
        }
        /// <summary>
        /// Opens an existing archive without the running checks; BackupDocument is disposable, so
        /// the caller owns the result and must dispose it.
        /// </summary>
        public static BackupDocument GetBackupDefinition(string pathToFile)
        {
            return BackupDocument.OpenFile(pathToFile);
        }


    }
}
