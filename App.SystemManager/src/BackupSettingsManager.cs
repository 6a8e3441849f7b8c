/*
 * Stores BackupRunnerSettings as JSON files in the system manager config folder: one file per
 * tenant named after its id, and Backup.settings for settings with no tenant. Load(Guid?) and Save
 * use the same naming, so a saved file is found again by its id, and LoadAll reads every
 * *.settings file there. Migrate turns the legacy file into a tenant file.
 */
using Newtonsoft.Json;
using ProtectorNet.Config.Abstract;
using System;
using System.Collections.Generic;
using System.IO;

namespace App.SystemManager
{
    public class BackupSettingsManager
    {
        private readonly IPathLocator _pathLocator;

        public BackupSettingsManager(IPathLocator pathLocator)
        {
            _pathLocator = pathLocator;
        }

        /// <summary>
        /// With fullPath true, file is used as given; otherwise it names a file in the config
        /// folder. A missing file gives null, not an exception.
        /// </summary>
        public BackupRunnerSettings Load(string file = "Backup.settings", bool fullPath = false)
        {
            string path = fullPath ? file : Path.Combine(_pathLocator.SysManagerConfigPath, file);
            if (!File.Exists(path))
                return null;
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using (TextReader textReader = new StreamReader(stream))
                {
                    using (JsonReader reader = new JsonTextReader(textReader))
                    {
                        JsonSerializer serializer = new JsonSerializer();
                        BackupRunnerSettings settings = serializer.Deserialize<BackupRunnerSettings>(reader);
                        return settings;
                    }
                }
            }
        }

        /// <summary>
        /// A tenant id yields "&lt;id&gt;.settings" in the Guid's default hyphenated form, the same
        /// text Save produces.
        /// </summary>
        public BackupRunnerSettings Load(Guid? tenant)
        {
            if (!tenant.HasValue || tenant == Guid.Empty) // Legacy Setting
                return Load();
            return Load(string.Format("{0}.settings", tenant));
        }

        public List<BackupRunnerSettings> LoadAll()
        {
            List<BackupRunnerSettings> result = new List<BackupRunnerSettings>();
            // Enumerates SysManagerConfigPath, the folder that Save writes to.
            foreach (string file in Directory.EnumerateFiles(_pathLocator.SysManagerConfigPath, "*.settings"))
            {
                result.Add(Load(file, true));
            }
            return result;
        }

        public bool Save(BackupRunnerSettings settings)
        {
            string file = "Backup.settings";
            if (settings.TenantId.HasValue && settings.TenantId.Value != Guid.Empty)
                file = string.Format("{0}.settings", settings.TenantId.Value.ToString());
            string path = Path.Combine(_pathLocator.SysManagerConfigPath, file);
            // FileMode.Create replaces any existing file, and FileShare.None blocks readers
            // meanwhile; the method returns true or throws.
            using (FileStream stream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                using (TextWriter writer = new StreamWriter(stream))
                {
                    using (JsonWriter jsonWriter = new JsonTextWriter(writer))
                    {
                        JsonSerializer serializer = new JsonSerializer();
                        serializer.Serialize(jsonWriter, settings);
                    }
                }
            }
            return true;
        }

        public void Migrate(ProtectorNet.CommonActors.TenantConfig tenant)
        {
            BackupRunnerSettings settings = Load();
            if (settings == null)
                return;
            settings.TenantId = tenant.Id;
            // Example: tenant name "North Campus" gives the prefix "NorthCampus_".
            settings.OutputFileName = tenant.Name.Replace(" ", "", StringComparison.InvariantCultureIgnoreCase) + "_";
            Save(settings);
            // Deletes the legacy file only after Save has returned and only for a non-empty id,
            // since an empty id would have saved over Backup.settings itself.
            if (settings.TenantId.HasValue && settings.TenantId.Value != Guid.Empty)
                File.Delete(Path.Combine(_pathLocator.SysManagerConfigPath, "Backup.settings"));
        }

        public bool DirectoryHasWritePermission(string path)
        {
            try
            {
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);

                // Probe file with a random name and a 1-byte buffer, removed by the OS on close.
                // Any exception, here or in creating the folder, including one for a null or
                // invalid path, returns false.
                using (File.Create(Path.Combine(path, Path.GetRandomFileName()), 1, FileOptions.DeleteOnClose)) { }
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
