/*
 * Severity levels for notifications, numbered from Alarm at zero to Debug at seven.
 */
namespace ProtectorNet
{
    public enum NotificationLevel
    {
        Alarm = 0,
        SystemStatus = 1,
        Error = 2,
        Warning = 3,
        Access = 4,
        Info = 5,
        Status = 6,
        Debug = 7,
    }
}
