/*
 * Four door lock states; Locked is 0, so it is the default.
 */
namespace ProtectorNet.Controllers.Gen1.Status;

public enum DoorLockState
{
    Locked,
    Unlocked,
    MotionUnlock,
    Jammed
}
