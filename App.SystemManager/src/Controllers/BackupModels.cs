/*
 * Describes the backup configuration as read back to a client and as submitted for change. The two
 * shapes list the same settings but differ in types: the update makes the interval nullable so
 * that it can be required, and takes the time as a DateTime rather than a string.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Security;

namespace App.SystemManager.Controllers
{
    public class BackupSettingsResponse
    {
        public bool BackupDatabase { get; set; }
        public bool BackupUserProfilePictures { get; set; }
        public bool BackupMapPictures { get; set; }
        public bool BackupNotificationPictures { get; set; }
        public bool BackupNotificationSounds { get; set; }
        public bool CompressBackup { get; set; }
        public bool AutomaticallyRemoveBackupsOlderThenXDays { get; set; }
        /// <summary>
        /// Used together with the flag above it, which switches automatic removal of older backups
        /// on or off.
        /// </summary>
        public int AutomaticallyRemoveBackupsOlderThenInterval { get; set; }
        public bool EncryptBackup { get; set; }
        public string EncryptedBackupParaphrase { get; set; }
        public string OutputFolder { get; set; }
        public BackupIntervalMode BackupInterval { get; set; }
        /// <summary>
        /// Nullable because a weekday only matters in weekly mode.
        /// </summary>
        public DayOfWeek? WeeklyDayOfWeek { get; set; }
        public int MonthlyDayOfMonth { get; set; }
        public string SelectedTime { get; set; }
    }

    public class UpdateBackupSettings
    {
        public bool BackupDatabase { get; set; }
        public bool BackupUserProfilePictures { get; set; }
        public bool BackupMapPictures { get; set; }
        public bool BackupNotificationPictures { get; set; }
        public bool BackupNotificationSounds { get; set; }
        public bool CompressBackup { get; set; }
        public bool AutomaticallyRemoveBackupsOlderThenXDays { get; set; }
        public int AutomaticallyRemoveBackupsOlderThenInterval { get; set; }
        public bool EncryptBackup { get; set; }
        public string EncryptedBackupParaphrase { get; set; }
        [Required()]
        public string OutputFolder { get; set; }
        [Required()]
        public BackupIntervalMode? BackupInterval { get; set; }
        public DayOfWeek? WeeklyDayOfWeek { get; set; }
        public int MonthlyDayOfMonth { get; set; }
        /// <summary>
        /// Parsed as DateTime? on input, whereas the response returns the time as a string.
        /// </summary>
        public DateTime? SelectedTime { get; set; }
    }
}
