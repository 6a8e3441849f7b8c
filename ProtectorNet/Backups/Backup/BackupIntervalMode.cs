/*
 * How often backups repeat: disabled, daily, weekly or monthly.
 */
namespace ProtectorNet.Backups.Backup
{
    public enum BackupIntervalMode
    {
        Disabled = 0,
        Daily = 1,
        Weekly = 2,
        Monthly = 3


    }
}
