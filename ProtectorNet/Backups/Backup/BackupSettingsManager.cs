/*
 * Stores each tenant's backup settings as a JSON file in the system manager config folder, named
 * "<tenant id>.settings", with Backup.settings as the default for settings without a tenant. Load,
 * LoadAll and Save map tenant ids to those file names, and Migrate moves the default file onto a
 * tenant. DirectoryHasWritePermission tests an output folder by writing a temporary file, and
 * BackupRunnerSettings is the serialized shape.
 */
using ProtectorNet.Config.Abstract;
using ProtectorNet.CommonActors;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace ProtectorNet.Backups.Backup
{
    public class BackupSettingsManager
    {
        private readonly IPathLocator _pathLocator;

        public BackupSettingsManager(IPathLocator pathLocator)
        {
            _pathLocator = pathLocator;
        }

        /// <summary>
        /// A relative name is joined to the config folder unless fullPath is set, and a missing
        /// file returns null. FileShare.Read lets other readers open the file while it is being
        /// read.
        /// </summary>
        public BackupRunnerSettings Load(string file = "Backup.settings", bool fullPath = false)
        {
            var filePath = fullPath ? file : Path.Combine(_pathLocator.SysManagerConfigPath, file);

            if (!File.Exists(filePath))
                return null;

            using (var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (var textReader = new StreamReader(fileStream))
            using (var reader = new JsonTextReader(textReader))
            {
                var serializer = new JsonSerializer();
                return serializer.Deserialize<BackupRunnerSettings>(reader);
            }
        }

        /// <summary>
        /// Null and Guid.Empty both resolve to Backup.settings, which is how schedules keyed by
        /// Guid.Empty find their file.
        /// </summary>
        public BackupRunnerSettings Load(Guid? tenant)
        {
            if (!tenant.HasValue || tenant == Guid.Empty)
                return Load();

            return Load($"{tenant}.settings");
        }

        public List<BackupRunnerSettings> LoadAll()
        {
            List<BackupRunnerSettings> settings = new List<BackupRunnerSettings>();
            // Matches Backup.settings as well as every tenant file, and passes full paths so Load
            // does not join the folder a second time.
            foreach (var file in Directory.EnumerateFiles(_pathLocator.SysManagerConfigPath, "*.settings"))
                   settings.Add(Load(file, true));

            return settings;
        }

        /// <summary>
        /// FileMode.Create replaces any existing file for the same tenant. Write errors surface as
        /// exceptions; otherwise the method returns true.
        /// </summary>
        public bool Save(BackupRunnerSettings settings)
        {
            var file = "Backup.settings";
            if(settings.TenantId.HasValue && settings.TenantId.Value != Guid.Empty)
                file = $"{settings.TenantId.Value.ToString()}.settings";

            var filePath = Path.Combine(_pathLocator.SysManagerConfigPath, file);

            using (var fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
            using (var textWriter = new StreamWriter(fileStream))
            using (var writer = new JsonTextWriter(textWriter))
            {
                var serializer = new JsonSerializer();
                serializer.Serialize(writer, settings);
            }
            return true;
        }

        /// <summary>
        /// Spaces are stripped from the tenant name to build the file prefix, so "Main Office"
        /// becomes "MainOffice_". The tenant file is saved before the default file is deleted, so a
        /// failed save leaves the original in place.
        /// </summary>
        public void Migrate(TenantConfig tenant)
        {
            var setting = Load("Backup.settings", false);

            if (setting == null)
                return;

            setting.TenantId = tenant.Id;
            setting.OutputFileName = tenant.Name.Replace(" ", "", StringComparison.InvariantCultureIgnoreCase) + "_";
            Save(setting);

            if (setting.TenantId.HasValue && setting.TenantId.Value != Guid.Empty)
                File.Delete(Path.Combine(_pathLocator.SysManagerConfigPath, "Backup.settings"));
        }

        /// <summary>
        /// Creates the folder if it is missing, then creates and closes a randomly named file
        /// opened with DeleteOnClose so nothing is left behind. Any exception, including one from a
        /// null or invalid path, yields false.
        /// </summary>
        public bool DirectoryHasWritePermission(string path)
        {
            try
            {
                if (!System.IO.Directory.Exists(path))
                    System.IO.Directory.CreateDirectory(path);

                var file = System.IO.File.Create(System.IO.Path.Combine(path, System.IO.Path.GetRandomFileName()), 1, FileOptions.DeleteOnClose);
                file.Dispose();

                return true;
            }
            catch { }

            return false;
        }
    }

    /// <summary>
    /// Newtonsoft.Json honours DataContract, so only DataMember properties are written and read;
    /// Password is marked IgnoreDataMember and never reaches the file.
    /// </summary>
    [DataContract]
    public class BackupRunnerSettings : IBackupSettings
    {
        [DataMember]
        public bool AutoGenerateOutputFileName { get; set; }
        [DataMember]
        public int AutomaticallyRemoveBackupsOlderThenInterval { get; set; }
        [DataMember]
        public bool AutomaticallyRemoveBackupsOlderThenXDays { get; set; }
        [DataMember]
        public bool BackupDatabase { get; set; }
        [DataMember]
        public bool BackupUserProfilePictures { get; set; }
        [DataMember]
        public bool BackupMapPictures { get; set; }
        [DataMember]
        public bool BackupNotificationPictures { get; set; }
        [DataMember]
        public bool BackupNotificationSounds { get; set; }
        [DataMember]
        public bool BackupCardImages { get; set; }
        [DataMember]
        public bool BackupRecordingConfig { get; set; }
        [DataMember]
        public bool CompressBackup { get; set; }
        [DataMember]
        public bool EncryptBackup { get; set; }
        [DataMember]
        public string EncryptedBackupParaphrase { get; set; }
        [DataMember]
        public string OutputFileName { get; set; }
        [DataMember]
        public string OutputFolder { get; set; }
        [DataMember]
        public string Username { get; set; }
        [IgnoreDataMember]
        public string Password { get; set; }
        [DataMember]
        public BackupIntervalMode BackupInterval { get; set; }
        [DataMember]
        public DayOfWeek? WeeklyDayOfWeek { get; set; }
        [DataMember]
        public int MonthlyDayOfMonth { get; set; }
        [DataMember]
        public DateTime? SelectedTime { get; set; }
        [DataMember]
        public Guid? TenantId { get; set; }
    }
}
