/*
 * Server trigger states as bits: Online is 1 and Offline is 2.
 */
namespace ProtectorNet.Alarm.Abstract.Triggers
{
    public enum AlarmServerTriggers
    {
        Online = 1 << 0,
        Offline = 1 << 1
    }
}
