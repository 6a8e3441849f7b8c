/*
 * Per-section flag byte kept in the section header; PerformBackup always passes None.
 */
namespace ProtectorNet.Backups.Backup
{
    public enum BackupSectionOptions : byte
    {
        None = 0x00,        
        
        AdvancedEncryption = 0x01,
    }
}
