/*
 * Byte-sized choice; anything but NoCompression gives entries Level5 compression.
 */
namespace ProtectorNet.Backups.Backup
{
    public enum BackupCompressionScheme : byte
    {
        NoCompression = 0x00,
        None = NoCompression,

        StandardCompression = 0x01
    }
}
