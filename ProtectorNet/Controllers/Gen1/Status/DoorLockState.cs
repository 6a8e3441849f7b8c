/*
 * Door lock states with explicit values from 0 to 3; Locked is the default.
 */
namespace ProtectorNet.Controllers.Gen1.Status;

public enum DoorLockState
{
    Locked      = 0,
    Unlocked    = 1,
    MotionUnlock = 2,
    Jammed      = 3,
}
