/*
 * Kind of data a section holds; its name forms the section's archive folder, as in
 * SQLRaw/.content. Text sections accept only SQLRaw and DBDifferential.
 */
namespace ProtectorNet.Backups.Backup
{
    [Flags]
    public enum BackupContentType : byte
    {
        SQLRaw = 0x01,
        DBDifferential = 0x02,
        ProfileImages = 0x04,
        SystemManagerDatabase = 0x8,
        SQLBack = 22,
        SQLDatabase = SQLBack,
        MapImages = 50,
        NotificationPictures = 51,
        NotificationsPicture = NotificationPictures,
        NotificationSounds = 52,
        CardImages = 53,
        RecordingConfig = 54,
        RecordingConfigFiles = RecordingConfig,
        RecordingDatabase = 55,
        RecordingKey = 56,
        RecordingCertificateFiles = RecordingKey,
        RecordingPresetFiles = 58
    }
}
