/*
 * Partition trigger conditions, each a separate bit from 1 << 0 to 1 << 8. They come in opposite
 * pairs, such as Alarm 128 and NoAlarm 256.
 */
namespace ProtectorNet.Alarm.Abstract.Triggers
{
    public enum AlarmPartitionTriggers
    {
        StayArm = 1 << 0,
        AwayArm = 1 << 1,
        Disarm = 1 << 2,
        Ready = 1 << 3,
        NotReady = 1 << 4,
        Trouble = 1 << 5,
        NoTrouble = 1 << 6,
        Alarm = 1 << 7,
        NoAlarm = 1 << 8
    }
}
