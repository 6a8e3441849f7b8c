/*
 * The state of a virtual keypad: online, offline, or in use elsewhere.
 */
namespace ProtectorNet.Alarm.Abstract.Enums;

public enum VirtualKeypadStatus
{
    Online,
    Offline,
    Occupied
}
