/*
 * Door trigger bits, int-backed and marked [Flags], with each member a distinct bit from 0x1 to
 * 0x4000. Values combine with bitwise OR: for example, Open | Unlocked gives 0x1 | 0x4 = 0x5.
 */
namespace ProtectorNet.Linking.Triggers
{
    [Flags]
    public enum DoorTriggers
    {
        Open = 0x1,
        Closed = 0x2,
        Unlocked = 0x4,
        Locked = 0x8,
        ForcedOpen = 0x10,
        HeldOpen = 0x20,
        ExternalMotionOn = 0x40,
        REXOn = 0x80,
        ExternalMotionOff = 0x100,
        REXOff = 0x200,
        Overridden = 0x400,
        Resumed = 0x800,
        CrisisLevel = 0x1000,
        DoorPreventUnlocking = 0x2000,
        DoorTimeZoneChanged = 0x4000
    }
}
