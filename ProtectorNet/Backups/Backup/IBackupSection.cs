/*
 * One part of a backup: its header, raw bytes and owning document.
 */
namespace ProtectorNet.Backups.Backup
{
    public interface IBackupSection
    {
        int Identifier { get; set; }
        IBackupSectionHeader Header { get; }
        byte[] Data { get; }

        bool IsValid { get; }
        string ValidationMessage { get; }

        IBackupDocument Document { get; }
    }
}
