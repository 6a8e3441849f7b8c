/*
 * Byte-sized choice; anything but NoEncryption protects entries when a passphrase is set.
 */
namespace ProtectorNet.Backups.Backup
{
    public enum BackupEncryptionScheme : byte
    {
        NoEncryption = 0x00,
        None = NoEncryption,

        StandardEncyption = 0x01
    }
}
