/*
 * Arm-state trigger values that run 1 to 6. The first two use shifts, 1 << 0 = 1 and 1 << 1 = 2,
 * and the rest are plain numbers.
 */
namespace ProtectorNet.Alarm.Abstract.Triggers
{
    public enum ArmTriggers
    {
        Disarmed = 1 << 0,
        StayArmed = 1 << 1,
        AwayArmed = 3,
        StayArmedWithNoEntryDelay = 4,
        AwayArmedWithNoEntryDelay = 5,
        NightModeArmed = 6
    }
}
