/*
 * Choices for one backup run: what to include, whether to compress or protect it with a
 * passphrase, and where to write it. PerformBackup reads them and sets OutputFolder to the current
 * directory when it is null.
 */
namespace ProtectorNet.Backups.Backup
{
    public interface IBackupSettings
    {
        /// <summary>
        /// When false, OutputFileName is the whole file name.
        /// </summary>
        bool AutoGenerateOutputFileName { get; set; }

        int AutomaticallyRemoveBackupsOlderThenInterval { get; set; }

        bool AutomaticallyRemoveBackupsOlderThenXDays { get; set; }

        bool BackupDatabase { get; set; }

        bool BackupUserProfilePictures { get; set; }
                
        bool BackupMapPictures { get; set; }                

        bool BackupNotificationPictures { get; set; }

        bool BackupNotificationSounds { get; set; }

        bool BackupCardImages { get; set; }

        bool BackupRecordingConfig { get; set; }  

        bool CompressBackup { get; set; }

        bool EncryptBackup { get; set; }

        string EncryptedBackupParaphrase { get; set; }

        string OutputFileName { get; set; }

        string OutputFolder { get; set; }

    }
}
