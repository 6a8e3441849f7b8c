/*
 * Shared vocabulary for canonical events: the kind of entity involved, dotted event-name strings
 * and the broad event category.
 */
using ProtectorNet.Lockset.Abstract.Models;

namespace ProtectorNet.Lockset.Abstract.Events;

public enum CanonicalEntityType
{
    /// <summary>
    /// This is the zero value, so an unset entity type reads as Unknown.
    /// </summary>
    Unknown = 0,
    Gateway,
    Lockset,
    Door,
    User,
    Credential,
    Reader
}

public static class CanonicalEventNames
{
    /// <summary>
    /// Names follow the pattern entity.action, for example door.opened, so any comparison must use
    /// these exact lowercase strings.
    /// </summary>
    public const string DoorOpened = "door.opened";
    public const string DoorDenied = "door.denied";
    public const string DeviceOnline = "device.online";
    public const string DeviceOffline = "device.offline";
    public const string LowBattery = "device.low_battery";
    public const string CommandCompleted = "command.completed";
    public const string CommandFailed = "command.failed";
    public const string FirmwareProgress = "firmware.progress";
    public const string LocksetProgress = "lockset.progress";
    public const string DoorSecure = "door.secure";
    public const string DoorPassage = "door.passage";
    public const string DoorLockdown = "door.lockdown";
    public const string DoorLockdownCleared = "door.lockdown_cleared";
    public const string TamperDetected = "device.tamper";
}

public enum CanonicalEventType
{
    /// <summary>
    /// The members have no explicit values, so DeviceStatusChanged is zero and is the default when
    /// unset.
    /// </summary>
    DeviceStatusChanged,
    Audit,
    FirmwareTransfer,
    LocksetTransfer,
    LocksetStatus,
}
