/*
 * Turns elevator and expander panel events into notification builders. Each public method starts a
 * notification for the site's customer and the panel's partition, stamps it with the event time in
 * UTC and in the host's local time, and tags it with a type string. It then sets a state value
 * that each method picks for itself, and attaches the panel plus, where relevant, the elevator
 * floor and the user with card. The methods read only their arguments and touch no shared state,
 * so callers can invoke them in any order and get back the chained CreateNotificationContext.
 */
using System;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;

namespace ProtectorNet.Notifications
{
    public class ElevatorNotifications : NotificationFactoryBase
    {
        private readonly ITimeProvider _timeProvider;

        public ElevatorNotifications(ITimeProvider timeProvider)
        {
            _timeProvider = timeProvider;
        }


        /// <summary>
        /// FLOOR_BUTTON notification whose state value is the caller's InputStatus itself, not a
        /// fixed string, so the reported state follows whatever status the caller passes. Only the
        /// panel and floor are attached; no user is added.
        /// </summary>
        public CreateNotificationContext CreateElevatorFloorButtonNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName, Elevator elevator, string elevatorName, Floor floor, string floorName, InputStatus inputStatus)
        {
            // Both timestamps come from the same DateTimeOffset. UtcDateTime yields a UTC-kind
            // DateTime, while ToLocalTime().DateTime yields the host's wall-clock time with
            // unspecified kind. For example, 10:00+02:00 gives 08:00 UTC and, on a host at UTC+1,
            // 09:00 local.
            return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "FLOOR_BUTTON").
                WithStateVal(inputStatus).
                AddPanel(panel).
                AddFloor(elevator, floor);
        }

        /// <summary>
        /// Card-based denial, reported as FLOOR_LOCK_STATE with NOT_ALLOWED_WITH_CARD. User and
        /// card are attached before the floor here, while the card-based unlock attaches them after
        /// the floor.
        /// </summary>
        public CreateNotificationContext CreateElevatorFloorNotAllowedWithCard(IPanelEvent panelEvent, Site site, HardwarePanel panel, User user, Card card, Elevator elevator, string elevatorName, Floor floor, string floorName, string userName, int siteCode, int cardNumber)
        {
            return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "FLOOR_LOCK_STATE").
                WithStateVal("NOT_ALLOWED_WITH_CARD").
                AddPanel(panel).
                AddUser(user, card).
                AddFloor(elevator, floor);
        }

        /// <summary>
        /// Denial without a credential: the same FLOOR_LOCK_STATE type with
        /// NOT_ALLOWED_WITHOUT_CARD, carrying only panel and floor because there is no user or card
        /// to attach.
        /// </summary>
        public CreateNotificationContext CreateElevatorFloorNotAllowedWithoutCard(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName, Elevator elevator, string elevatorName, Floor floor, string floorName)
        {
            return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "FLOOR_LOCK_STATE").
                WithStateVal("NOT_ALLOWED_WITHOUT_CARD").
                AddPanel(panel).
                AddFloor(elevator, floor);
        }

        /// <summary>
        /// Card-based unlock, reported as FLOOR_LOCK_STATE with UNLOCKED_WITH_CARD. The floor is
        /// attached first and the user with card last.
        /// </summary>
        public CreateNotificationContext CreateElevatorFloorUnlockedWithCard(IPanelEvent panelEvent, Site site, HardwarePanel panel, User user, Card card, Elevator elevator, string elevatorName, Floor floor, string floorName, string userName, int siteCode, int cardNumber)
        {
            return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "FLOOR_LOCK_STATE").
                WithStateVal("UNLOCKED_WITH_CARD").
                AddPanel(panel).
                AddFloor(elevator, floor).
                AddUser(user, card);
        }

        /// <summary>
        /// Unlock with no card involved: FLOOR_LOCK_STATE with UNLOCKED_WITHOUT_CARD, panel and
        /// floor only.
        /// </summary>
        public CreateNotificationContext CreateElevatorFloorUnlockedWithoutCard(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName, Elevator elevator, string elevatorName, Floor floor, string floorName)
        {
            return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "FLOOR_LOCK_STATE").
                WithStateVal("UNLOCKED_WITHOUT_CARD").
                AddPanel(panel).
                AddFloor(elevator, floor);
        }


        /// <summary>
        /// End of a floor override, reported as FLOOR_OVERRIDE_STATE with RESUMED. Unlike the
        /// enabled variants, no time zone mode or timeout is passed to the state value.
        /// </summary>
        public CreateNotificationContext CreateElevatorFloorTzModeOverrideDisabled(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName, Elevator elevator, string elevatorName, Floor floor, string floorName)
        {
            return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "FLOOR_OVERRIDE_STATE").
                WithStateVal("RESUMED").
                AddPanel(panel).
                AddFloor(elevator, floor);            
        }

        /// <summary>
        /// Override start whose label depends on the timeout, with the mode and raw timeout passed
        /// alongside.
        /// </summary>
        public CreateNotificationContext CreateElevatorFloorTzModeOverrideEnabled(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName, Elevator elevator, string elevatorName, Floor floor, string floorName, FloorTimeZoneMode floorTz, uint timeOut)
        {
            return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "FLOOR_OVERRIDE_STATE").
                WithStateVal((timeOut > 0) ? "TIME" : "MANUAL", floorTz, timeOut).
                AddPanel(panel).
                AddFloor(elevator, floor);
        }

        /// <summary>
        /// Override that resumes automatically, always labelled AUTO whatever the timeout value,
        /// including zero. The mode and timeout still travel with the state.
        /// </summary>
        public CreateNotificationContext CreateElevatorFloorTzModeOverrideEnabledWithAutoResume(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName, Elevator elevator, string elevatorName, Floor floor, string floorName, FloorTimeZoneMode floorTz, uint timeOut)
        {
            return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "FLOOR_OVERRIDE_STATE").
                WithStateVal("AUTO", floorTz, timeOut).
                AddPanel(panel).
                AddFloor(elevator, floor);
        }

        /// <summary>
        /// Holiday schedule change, reported as FLOOR_TZ_STATE with HOLIDAY plus the mode and
        /// timeout.
        /// </summary>
        public CreateNotificationContext CreateElevatorFloorHTZModeChanged(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName, Elevator elevator, string elevatorName, Floor floor, string floorName, FloorTimeZoneMode floorTz, uint timeOut)
        {
            return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "FLOOR_TZ_STATE").
                WithStateVal("HOLIDAY", floorTz, timeOut).
                AddPanel(panel).
                AddFloor(elevator, floor);
        }

        /// <summary>
        /// Builds exactly the same FLOOR_TZ_STATE / HOLIDAY notification as the non-debug holiday
        /// method, from the same arguments.
        /// </summary>
        public CreateNotificationContext CreateElevatorDebugFloorHTZModeChanged(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName, Elevator elevator, string elevatorName, Floor floor, string floorName, FloorTimeZoneMode floorTz, uint timeOut)
        {
            return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "FLOOR_TZ_STATE").
                WithStateVal("HOLIDAY", floorTz, timeOut).
                AddPanel(panel).
                AddFloor(elevator, floor);
        }

        /// <summary>
        /// Time zone change labelled OTR under FLOOR_TZ_STATE, with the mode and timeout attached.
        /// </summary>
        public CreateNotificationContext CreateElevatorFloorOTZModeChanged(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName, Elevator elevator, string elevatorName, Floor floor, string floorName, FloorTimeZoneMode floorTz, uint timeOut)
        {
            return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "FLOOR_TZ_STATE").
                WithStateVal("OTR", floorTz, timeOut).
                AddPanel(panel).
                AddFloor(elevator, floor);
        }

        /// <summary>
        /// Produces the same FLOOR_TZ_STATE / OTR notification as the non-debug OTR method.
        /// </summary>
        public CreateNotificationContext CreateElevatorDebugFloorOTZModeChanged(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName, Elevator elevator, string elevatorName, Floor floor, string floorName, FloorTimeZoneMode floorTz, uint timeOut)
        {
            return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "FLOOR_TZ_STATE").
                WithStateVal("OTR", floorTz, timeOut).
                AddPanel(panel).
                AddFloor(elevator, floor);
        }

        /// <summary>
        /// Regular schedule change, reported as FLOOR_TZ_STATE with SCHEDULE plus the mode and
        /// timeout.
        /// </summary>
        public CreateNotificationContext CreateElevatorFloorTZModeChanged(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName, Elevator elevator, string elevatorName, Floor floor, string floorName, FloorTimeZoneMode floorTz, uint timeOut)
        {
            return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "FLOOR_TZ_STATE").
                WithStateVal("SCHEDULE", floorTz, timeOut).
                AddPanel(panel).
                AddFloor(elevator, floor);
        }

        /// <summary>
        /// Produces the same FLOOR_TZ_STATE / SCHEDULE notification as the non-debug schedule
        /// method.
        /// </summary>
        public CreateNotificationContext CreateElevatorDebugFloorTZModeChanged(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName, Elevator elevator, string elevatorName, Floor floor, string floorName, FloorTimeZoneMode floorTz, uint timeOut)
        {
            return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "FLOOR_TZ_STATE").
                WithStateVal("SCHEDULE", floorTz, timeOut).
                AddPanel(panel).
                AddFloor(elevator, floor);
        }


        /// <summary>
        /// Expander status change on a panel, typed EXPANDER_STATUS. Only the panel is attached,
        /// since no elevator, floor or user is involved.
        /// </summary>
        public CreateNotificationContext CreatePanelSlaveDeviceConvertNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName, DeviceType deviceType, int deviceIndex, bool isOpen)
        {
            return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "EXPANDER_STATUS").
                WithStateVal(isOpen ? "OPEN" : "CLOSED", deviceIndex, deviceType).
                AddPanel(panel);
        }
    }
}
