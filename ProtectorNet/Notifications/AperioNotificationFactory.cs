/*
 * Turns single Aperio lock events reported by a hardware panel into notification contexts, with
 * one factory method per event kind. Each method takes the same path: it asks
 * NotificationHelpers.CreateNotification for a context keyed by the site's customer, the panel's
 * partition, the event time in UTC and in server-local time, and a category string, then sets a
 * state value and attaches the panel and door. Three categories are used: debug status, device
 * state and door state. The state string within the category names the exact event. The class
 * holds only a readonly field, so its methods share no changing state and can be called in any
 * order.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.DateHelpers;

namespace ProtectorNet.Notifications;

/// <summary>
/// A caller picks the method that matches the event it decoded, passes the panel event together
/// with its site, panel and door, and gets back the built context.
/// </summary>
public class AperioNotificationFactory : NotificationFactoryBase
{
    private readonly ITimeProvider _timeProvider;

    public AperioNotificationFactory(ITimeProvider timeProvider)
    {
        _timeProvider = timeProvider;
    }

    /// <summary>
    /// Builds the debug-status notification for a door-mode reset. The customer id comes from the
    /// site and the partition id comes from the panel, so the two arguments must describe the same
    /// installation or the pair stored on the notification will not match.
    /// </summary>
    public CreateNotificationContext CreateAperioDebugEventResetDoorMode(IPanelEvent panelEvent, Site site, HardwarePanel panel,
        string panelName, DoorBase door, string doorName)
    {
        // EventDate is converted twice. ToUniversalTime().UtcDateTime gives a DateTime of kind
        // Utc, and ToLocalTime().DateTime gives the same instant in the server's time zone with
        // kind Unspecified. For an event stamped 10:00 at offset +02:00, both values read 08:00 on
        // a server running at UTC, while on a server at UTC-05:00 the local value reads 03:00.
        // Both times come from the event, not from the moment this method runs.
        var doorContextNotification
            = NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
                panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime,
                "APERIO_DEBUG_STATUS");


        // The category stays APERIO_DEBUG_STATUS, and RESET_DOOR_MODE picks the specific event.
        // The result of the chain is discarded and the original variable is returned. The state,
        // panel and door therefore reach the caller only through changes these calls make on that
        // same context object.
        doorContextNotification.WithStateVal("RESET_DOOR_MODE").AddPanel(panel)
            .AddDoor(door);

        return doorContextNotification;
    }


    /// <summary>
    /// Same shape as the reset method, differing only in the state value SET_DOOR_MODE_UNLOCK.
    /// Every method in this class repeats the same create, state, panel and door steps, so a change
    /// to those shared steps must be made in each one.
    /// </summary>
    public CreateNotificationContext CreateAperioDebugEventSetDoorModeUnlock(IPanelEvent panelEvent, Site site, HardwarePanel panel, 
        string panelName, DoorBase door, string doorName)
    {
        var doorContextNotification
            = NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
                panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime,
                "APERIO_DEBUG_STATUS");

        doorContextNotification.WithStateVal("SET_DOOR_MODE_UNLOCK").AddPanel(panel)
            .AddDoor(door);

        return doorContextNotification;
    }

    /// <summary>
    /// Reports the lock's firmware version. major and minor are bytes, limited to 0 through 255,
    /// and build is a signed short, limited to -32768 through 32767, so any wider value must be
    /// narrowed by the caller before it gets here.
    /// </summary>
    public CreateNotificationContext CreateAperioVersion(IPanelEvent panelEvent, Site site, HardwarePanel panel, 
        string panelName, DoorBase door, string doorName, byte major, byte minor, short build)
    {
        var doorContextNotification
            = NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
                panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime,
                "APERIO_DEBUG_STATUS");

        // This is the only method that passes extra arguments to WithStateVal, sending the version
        // numbers alongside APERIO_VERSION. For example, version 2.1 build 305 passes 2, 1 and 305
        // after the state string.
        doorContextNotification.WithStateVal("APERIO_VERSION", major, minor, build).AddPanel(panel)
            .AddDoor(door);

        return doorContextNotification;
    }

    /// <summary>
    /// First of nine methods that use the category APERIO_DEVICE_STATE. They differ from the
    /// door-state group further down only by that category string and their own state values.
    /// </summary>
    public CreateNotificationContext CreateAperioStateWatchdogReset(IPanelEvent panelEvent, Site site, HardwarePanel panel, 
        string panelName, DoorBase door, string doorName)
    {
        var doorContextNotification
            = NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
                panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime,
                "APERIO_DEVICE_STATE");
        
        // WATCHDOG_RESET is a separate state from RESTARTED further down, and the caller chooses
        // between them by calling one method or the other.
        doorContextNotification.WithStateVal("WATCHDOG_RESET").AddPanel(panel)
            .AddDoor(door);

        return doorContextNotification;
    }

    /// <summary>
    /// DISTURBANCE_CLEARED pairs with DISTURBANCE_DETECTED in the next method, but nothing here
    /// links the two. Each call builds a standalone notification.
    /// </summary>
    public CreateNotificationContext CreateAperioStateDisturbanceCleared(IPanelEvent panelEvent, Site site, HardwarePanel panel, 
        string panelName, DoorBase door, string doorName)
    {
        var doorContextNotification
            = NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
                panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, 
                "APERIO_DEVICE_STATE");

        doorContextNotification.WithStateVal("DISTURBANCE_CLEARED").AddPanel(panel)
            .AddDoor(door);

        return doorContextNotification;
    }

    /// <summary>
    /// The method name mentions a radio disturbance, but the stored state is plain
    /// DISTURBANCE_DETECTED. Search by the string value when tracing these events through stored
    /// notifications.
    /// </summary>
    public CreateNotificationContext CreateAperioStateRadioDisturbanceDetected(IPanelEvent panelEvent, Site site, HardwarePanel panel, 
        string panelName, DoorBase door, string doorName)
    {
        var doorContextNotification
            = NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
                panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime,
                "APERIO_DEVICE_STATE");
        
        doorContextNotification.WithStateVal("DISTURBANCE_DETECTED").AddPanel(panel)
            .AddDoor(door);

        return doorContextNotification;
    }

    public CreateNotificationContext CreateAperioStateDeviceOnline(IPanelEvent panelEvent, Site site, HardwarePanel panel,
        string panelName, DoorBase door, string doorName)
    {
        var doorContextNotification
            = NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
                panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, 
                "APERIO_DEVICE_STATE");
        
        // The ONLINE string here sits under APERIO_DEVICE_STATE, while CreateAperioDoorOnline
        // sends the same ONLINE string under APERIO_DOOR_STATE. A consumer must read the category
        // as well as the state to tell device and door apart.
        doorContextNotification.WithStateVal("ONLINE").AddPanel(panel)
            .AddDoor(door);

        return doorContextNotification;
    }

    public CreateNotificationContext CreateAperioStateDeviceOffline(IPanelEvent panelEvent, Site site, HardwarePanel panel,
        string panelName, DoorBase door, string doorName)
    {
        var doorContextNotification
            = NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
                panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime,
                "APERIO_DEVICE_STATE");

        // Same pairing as ONLINE above: OFFLINE also appears in the door-state group, and only the
        // category separates the two.
        doorContextNotification.WithStateVal("OFFLINE").AddPanel(panel)
            .AddDoor(door);

        return doorContextNotification;
    }

    /// <summary>
    /// Battery level is split across three methods, covering BATTERY_OK, BATTERY_LOW and
    /// BATTERY_FLAT. No level value is passed in, so the caller decides which band applies before
    /// choosing the method.
    /// </summary>
    public CreateNotificationContext CreateAperioStateBatteryOK(IPanelEvent panelEvent, Site site, HardwarePanel panel,
        string panelName, DoorBase door, string doorName)
    {
        var doorContextNotification
            = NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
                panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime,
                "APERIO_DEVICE_STATE");

        doorContextNotification.WithStateVal("BATTERY_OK").AddPanel(panel)
            .AddDoor(door);

        return doorContextNotification;
    }

    public CreateNotificationContext CreateAperioStateBatteryLow(IPanelEvent panelEvent, Site site, HardwarePanel panel,
        string panelName, DoorBase door, string doorName)
    {
        var doorContextNotification
            = NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
                panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime,
                "APERIO_DEVICE_STATE");

        doorContextNotification.WithStateVal("BATTERY_LOW").AddPanel(panel)
            .AddDoor(door);

        return doorContextNotification;
    }

    /// <summary>
    /// BATTERY_FLAT is the last of the three battery states. It is built exactly like the other
    /// two, with only the state string changed.
    /// </summary>
    public CreateNotificationContext CreateAperioStateBatteryFlat(IPanelEvent panelEvent, Site site, HardwarePanel panel,
        string panelName, DoorBase door, string doorName)
    {
        var doorContextNotification
            = NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
                panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, 
                "APERIO_DEVICE_STATE");

        doorContextNotification.WithStateVal("BATTERY_FLAT").AddPanel(panel)
            .AddDoor(door);

        return doorContextNotification;
    }

    /// <summary>
    /// RESTARTED closes the device-state group. Like the others, it records the panel event's own
    /// time rather than the time the restart is processed.
    /// </summary>
    public CreateNotificationContext CreateAperioStateRestarted(IPanelEvent panelEvent, Site site, HardwarePanel panel,
        string panelName, DoorBase door, string doorName)
    {
        var doorContextNotification
            = NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
                panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime,
                "APERIO_DEVICE_STATE");

        doorContextNotification.WithStateVal("RESTARTED").AddPanel(panel)
            .AddDoor(door);

        return doorContextNotification;
    }

    /// <summary>
    /// First of fifteen methods that use the category APERIO_DOOR_STATE. Five of them cover lock
    /// position: jammed, secured, locked, unlocked and unknown.
    /// </summary>
    public CreateNotificationContext CreateAperioLockJammed(IPanelEvent panelEvent, Site site, HardwarePanel panel,
        string panelName, DoorBase door, string doorName)
    {
        var doorContextNotification
            = NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
                panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, 
                "APERIO_DOOR_STATE");

        doorContextNotification.WithStateVal("LOCK_JAMMED").AddPanel(panel)
            .AddDoor(door);

        return doorContextNotification;
    }

    public CreateNotificationContext CreateAperioLockSecured(IPanelEvent panelEvent, Site site, HardwarePanel panel, 
        string panelName, DoorBase door, string doorName)
    {
        var doorContextNotification
            = NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
                panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime,
                "APERIO_DOOR_STATE");

        // LOCK_SECURED and LOCK_LOCKED are distinct strings with distinct methods. Collapsing them
        // into one would change what consumers of the door-state category receive.
        doorContextNotification.WithStateVal("LOCK_SECURED").AddPanel(panel)
            .AddDoor(door);

        return doorContextNotification;
    }

    public CreateNotificationContext CreateAperioLockLocked(IPanelEvent panelEvent, Site site, HardwarePanel panel,
        string panelName, DoorBase door, string doorName)
    {
        var doorContextNotification
            = NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
                panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime,
                "APERIO_DOOR_STATE");

        doorContextNotification.WithStateVal("LOCK_LOCKED").AddPanel(panel)
            .AddDoor(door);

        return doorContextNotification;
    }

    public CreateNotificationContext CreateAperioLockUnlocked(IPanelEvent panelEvent, Site site, HardwarePanel panel,
        string panelName, DoorBase door, string doorName)
    {
        var doorContextNotification
            = NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
                panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, 
                "APERIO_DOOR_STATE");

        doorContextNotification.WithStateVal("LOCK_UNLOCKED").AddPanel(panel)
            .AddDoor(door);

        return doorContextNotification;
    }

    /// <summary>
    /// LOCK_UNKNOWN is its own stored value rather than the absence of a notification, so a caller
    /// that cannot decode the lock position still produces a door-state record.
    /// </summary>
    public CreateNotificationContext CreateAperioLockUnknown(IPanelEvent panelEvent, Site site, HardwarePanel panel,
        string panelName, DoorBase door, string doorName)
    {
        var doorContextNotification
            = NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
                panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime,
                "APERIO_DOOR_STATE");

        doorContextNotification.WithStateVal("LOCK_UNKNOWN").AddPanel(panel)
            .AddDoor(door);

        return doorContextNotification;
    }

    /// <summary>
    /// Three methods cover the door activator: active, inactive and unknown.
    /// </summary>
    public CreateNotificationContext CreateAperioDoorActivatorActive(IPanelEvent panelEvent, Site site, HardwarePanel panel, 
        string panelName, DoorBase door, string doorName)
    {
        var doorContextNotification
            = NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
                panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime,
                "APERIO_DOOR_STATE");

        doorContextNotification.WithStateVal("ACTIVATOR_ACTIVE").AddPanel(panel)
            .AddDoor(door);

        return doorContextNotification;
    }

    public CreateNotificationContext CreateAperioDoorActivatorNotActive(IPanelEvent panelEvent, Site site, HardwarePanel panel,
        string panelName, DoorBase door, string doorName)
    {
        var doorContextNotification
            = NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
                panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime,
                "APERIO_DOOR_STATE");

        // The method name says NotActive, but the stored state is ACTIVATOR_INACTIVE.
        doorContextNotification.WithStateVal("ACTIVATOR_INACTIVE").AddPanel(panel)
            .AddDoor(door);

        return doorContextNotification;
    }

    public CreateNotificationContext CreateAperioDoorActivatorUnknown(IPanelEvent panelEvent, Site site, HardwarePanel panel, 
        string panelName, DoorBase door, string doorName)
    {
        var doorContextNotification
            = NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
                panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime,
                "APERIO_DOOR_STATE");

        doorContextNotification.WithStateVal("ACTIVATOR_UNKNOWN").AddPanel(panel)
            .AddDoor(door);

        return doorContextNotification;
    }

    /// <summary>
    /// The tamper methods do not mirror their names. Tampered stores TAMPER_TRIGGERED, and
    /// TamperNot in the next method stores TAMPER_OK.
    /// </summary>
    public CreateNotificationContext CreateAperioDoorTampered(IPanelEvent panelEvent, Site site, HardwarePanel panel,
        string panelName, DoorBase door, string doorName)
    {
        var doorContextNotification
            = NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
                panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, 
                "APERIO_DOOR_STATE");

        doorContextNotification.WithStateVal("TAMPER_TRIGGERED").AddPanel(panel)
            .AddDoor(door);

        return doorContextNotification;
    }

    public CreateNotificationContext CreateAperioDoorTamperNot(IPanelEvent panelEvent, Site site, HardwarePanel panel,
        string panelName, DoorBase door, string doorName)
    {
        var doorContextNotification
            = NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
                panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, 
                "APERIO_DOOR_STATE");

        doorContextNotification.WithStateVal("TAMPER_OK").AddPanel(panel)
            .AddDoor(door);

        return doorContextNotification;
    }

    public CreateNotificationContext CreateAperioDoorTamperUnknown(IPanelEvent panelEvent, Site site, HardwarePanel panel,
        string panelName, DoorBase door, string doorName)
    {
        var doorContextNotification
            = NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
                panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, 
                "APERIO_DOOR_STATE");

        // TAMPER_UNKNOWN completes the tamper trio, built the same way as the lock and activator
        // unknown states.
        doorContextNotification.WithStateVal("TAMPER_UNKNOWN").AddPanel(panel)
            .AddDoor(door);

        return doorContextNotification;
    }

    /// <summary>
    /// Handle use is reported as two separate states, HANDLE_USED and HANDLE_NOT_USED, with no
    /// unknown variant, unlike the lock, activator and tamper groups.
    /// </summary>
    public CreateNotificationContext CreateAperioDoorHandleUsed(IPanelEvent panelEvent, Site site, HardwarePanel panel,
        string panelName, DoorBase door, string doorName)
    {
        var doorContextNotification
            = NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
                panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime,
                "APERIO_DOOR_STATE");

        doorContextNotification.WithStateVal("HANDLE_USED").AddPanel(panel)
            .AddDoor(door);

        return doorContextNotification;
    }

    public CreateNotificationContext CreateAperioDoorHandleNotUsed(IPanelEvent panelEvent, Site site, HardwarePanel panel,
        string panelName, DoorBase door, string doorName)
    {
        var doorContextNotification
            = NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
                panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime,
                "APERIO_DOOR_STATE");

        doorContextNotification.WithStateVal("HANDLE_NOT_USED").AddPanel(panel)
            .AddDoor(door);

        return doorContextNotification;
    }

    public CreateNotificationContext CreateAperioDoorOnline(IPanelEvent panelEvent, Site site, HardwarePanel panel, 
        string panelName, DoorBase door, string doorName)
    {
        var doorContextNotification
            = NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
                panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime,
                "APERIO_DOOR_STATE");

        // The same ONLINE value as CreateAperioStateDeviceOnline, but under APERIO_DOOR_STATE, so
        // filtering on the state alone would mix the door and device records.
        doorContextNotification.WithStateVal("ONLINE").AddPanel(panel)
            .AddDoor(door);
        
        return doorContextNotification;
    }

    public CreateNotificationContext CreateAperioDoorOffline(IPanelEvent panelEvent, Site site, HardwarePanel panel, 
        string panelName, DoorBase door, string doorName)
    {
        var doorContextNotification
            = NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
                panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime,
                "APERIO_DOOR_STATE");

        // The last door-state method, mirroring CreateAperioStateDeviceOffline with the door
        // category.
        doorContextNotification.WithStateVal("OFFLINE").AddPanel(panel)
            .AddDoor(door);

        return doorContextNotification;
    }
}
