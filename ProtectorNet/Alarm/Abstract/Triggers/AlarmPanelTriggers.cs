/*
 * Panel trigger states. Online is 0 and Offline is 1; these are plain numbers, not bits.
 */
namespace ProtectorNet.Alarm.Abstract.Triggers;

public enum AlarmPanelTriggers
{
    Online,
    Offline
}
