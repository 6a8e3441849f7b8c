/*
 * Describes one section; ContentType also names the section's folder inside the archive.
 */
namespace ProtectorNet.Backups.Backup
{
    public interface IBackupSectionHeader
    {
        BackupContentType ContentType { get; }
        BackupSectionOptions Options { get; set; }
        int ContentLength { get; set; }

        bool IsValid { get; }
        string ValidationMessage { get; }
    }
}
