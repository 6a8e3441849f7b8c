/*
 * Zone trigger conditions as separate bits from 1 to 128, in opposite pairs such as Open 4 and
 * Closed 8.
 */
namespace ProtectorNet.Alarm.Abstract.Triggers;

public enum AlarmZoneTriggers
{
    Bypassed = 1 << 0,
    NotBypassed = 1 << 1,
    Open = 1 << 2,
    Closed = 1 << 3,
    LowBattery = 1 << 4,
    EnoughBattery = 1 << 5,
    InAlarm = 1 << 6,
    NotInAlarm = 1 << 7
}
