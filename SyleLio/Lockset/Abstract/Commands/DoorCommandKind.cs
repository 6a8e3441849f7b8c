/*
 * Door actions a command can request, each with an explicit fixed number.
 */
namespace ProtectorNet.Lockset.Abstract.Commands;

public enum DoorCommandKind
{
    Lockdown = 0,
    CancelLockdown = 1,
    EmergencyPassage = 2,
    Unlock = 3,
    Lock = 4,
    Pulse = 5,
    Resume = 6
}
