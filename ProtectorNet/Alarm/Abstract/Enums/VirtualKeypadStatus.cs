/*
 * The state of a virtual keypad: online, offline, or in use elsewhere; and the outcome of a
 * browser's request to join or leave a panel's keypad.
 */
namespace ProtectorNet.Alarm.Abstract.Enums;

public enum VirtualKeypadStatus
{
    Online,
    Offline,
    Occupied,
    Success,
    NotSupported,
    ServerError
}
