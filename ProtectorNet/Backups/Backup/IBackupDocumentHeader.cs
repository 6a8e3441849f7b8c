/*
 * Archive-wide facts: creation time, software version, compression and encryption schemes, section
 * count and types. Text sections check the schemes here when writing or reading entries.
 */
namespace ProtectorNet.Backups.Backup
{
    public interface IBackupDocumentHeader
    {
        int NumberofSections { get; }
        DateTime BackupDate { get; }
        Version SoftwareVersion { get; }
        BackupCompressionScheme CompressionScheme { get; }
        BackupEncryptionScheme EncryptionScheme { get; }
        int SectionIdentifierSum { get; }

        bool IsValid { get; }
        string? ValidationMessage { get; }
        List<BackupContentType> SectionTypes { get; set; }
    }
}
