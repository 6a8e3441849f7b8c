/*
 * Holds one backup configuration, either the legacy one that has no tenant or one tenant's.
 * BackupSettingsManager stores it as JSON, and BackupScheduler schedules and runs backups from it.
 * Json.NET honors these DataContract attributes, so only DataMember properties are written, and
 * Password, marked IgnoreDataMember, is null after a load.
 */
using App.SystemManager.Backup;
using System;
using System.Runtime.Serialization;

namespace App.SystemManager
{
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

        /// <summary>
        /// The scheduler reads this only in monthly mode; a day beyond the month's length runs on
        /// the month's last day.
        /// </summary>
        [DataMember]
        public int MonthlyDayOfMonth { get; set; }

        [DataMember]
        public DateTime? SelectedTime { get; set; }

        /// <summary>
        /// Null or Guid.Empty selects the legacy file Backup.settings; any other id stores the
        /// settings in a file named after that id.
        /// </summary>
        [DataMember]
        public Guid? TenantId { get; set; }
    }
}
