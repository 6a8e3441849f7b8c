/*
 * Bit flags for access-code permissions. Each value is a distinct power of two, so several can be
 * combined.
 */
namespace ProtectorNet.Alarm.Abstract.Enums
{
    [Flags()]
    public enum AccessCodeAttributes
    {
        DuressCode = 1,
        Supervisor = 2,
        BellSquawk = 4,
        OneTimeUse = 8,
        RemoteAccessEnabled = 16,
        CanBypassZone = 32,
    }
}
