/*
 * Contract for a whole backup: its header, its sections and the passphrase entries use;
 * AddSection's updateHeader flag defaults to true.
 */
namespace ProtectorNet.Backups.Backup
{
    public interface IBackupDocument
    {
        IBackupDocumentHeader Header { get; set; }
        IEnumerable<BackupSection> Sections { get; set; }

        bool IsValid { get; }
        string ValidationMessage { get; }

        string EncryptionParaphrase { get; }

        void AddSection(BackupSection section, bool updateHeader = true);
        void UpdateHeader();
    }
}
