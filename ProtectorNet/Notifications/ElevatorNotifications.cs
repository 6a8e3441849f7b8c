/*
 * Builds notification records for elevator floor events and expander contact changes reported by a
 * panel. Every method follows the same path. NotificationHelpers.CreateNotification starts a
 * record from the site's customer, the panel's partition, the event time in UTC and as the panel
 * recorded it, and a type string. WithStateVal then sets the state, and AddPanel, AddFloor and,
 * for card events, AddUser attach the related entities. The methods change no shared state, so
 * they can be called in any order. Each returns the resulting CreateNotificationContext.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;

namespace ProtectorNet.Notifications
{
    /// <summary>
    /// Each public method maps one kind of panel event to one notification type and one state
    /// value. The floor methods use FLOOR_BUTTON, FLOOR_LOCK_STATE, FLOOR_OVERRIDE_STATE or
    /// FLOOR_TZ_STATE, and the expander method uses EXPANDER_STATUS.
    /// </summary>
    public class ElevatorNotifications : NotificationFactoryBase
    {
        private readonly ITimeProvider _timeProvider;

        public ElevatorNotifications(ITimeProvider timeProvider)
        {
            _timeProvider = timeProvider;
        }

        /// <summary>
        /// Both timestamps come from the same EventDate, which keeps its offset. For 10:00 at
        /// +02:00, the UTC argument is 08:00 and the second argument is 10:00, the panel's own
        /// clock reading. Unlike the lock methods, which pass fixed strings, this method passes the
        /// raw InputStatus as the state value.
        /// </summary>
        public CreateNotificationContext CreateElevatorFloorButtonNotification(IPanelEvent panelEvent, Site site,
            HardwarePanel panel, string panelName, Elevator elevator, string elevatorName, Floor floor,
            string floorName, InputStatus inputStatus)
        {
            return NotificationHelpers
                .CreateNotification(site.CustomerId, panel.PartitionId, panelEvent.EventDate.ToUniversalTime().UtcDateTime,
                    panelEvent.EventDate.DateTime, "FLOOR_BUTTON")
                .WithStateVal(inputStatus).AddPanel(panel).AddFloor(elevator, floor);
        }

        /// <summary>
        /// Records a refused floor under FLOOR_LOCK_STATE with state NOT_ALLOWED_WITH_CARD. The
        /// user and card are attached before the floor, so the entities are added in panel, user,
        /// floor order.
        /// </summary>
        public CreateNotificationContext CreateElevatorFloorNotAllowedWithCard(IPanelEvent panelEvent, Site site, 
            HardwarePanel panel, User user, Card card, Elevator elevator, string elevatorName, Floor floor, string floorName,
            string userName, int siteCode, int cardNumber)
        {
            return NotificationHelpers
                .CreateNotification(site.CustomerId, panel.PartitionId, panelEvent.EventDate.ToUniversalTime().UtcDateTime,
                    panelEvent.EventDate.DateTime, "FLOOR_LOCK_STATE")
                .WithStateVal("NOT_ALLOWED_WITH_CARD").AddPanel(panel).AddUser(user, card).AddFloor(elevator, floor);
        }

        /// <summary>
        /// Same type as the card refusal, with state NOT_ALLOWED_WITHOUT_CARD. No user or card is
        /// attached, so the record names only the panel and the floor.
        /// </summary>
        public CreateNotificationContext CreateElevatorFloorNotAllowedWithoutCard(IPanelEvent panelEvent, Site site,
            HardwarePanel panel, string panelName, Elevator elevator, string elevatorName, Floor floor, string floorName)
        {
            return NotificationHelpers
                .CreateNotification(site.CustomerId, panel.PartitionId, panelEvent.EventDate.ToUniversalTime().UtcDateTime,
                    panelEvent.EventDate.DateTime, "FLOOR_LOCK_STATE")
                .WithStateVal("NOT_ALLOWED_WITHOUT_CARD").AddPanel(panel).AddFloor(elevator, floor);
        }

        /// <summary>
        /// Shares the FLOOR_LOCK_STATE type with the refusals and uses state UNLOCKED_WITH_CARD.
        /// Here the floor is attached before the user and card, the reverse of the refusal method.
        /// </summary>
        public CreateNotificationContext CreateElevatorFloorUnlockedWithCard(IPanelEvent panelEvent, Site site,
            HardwarePanel panel, User user, Card card, Elevator elevator, string elevatorName, Floor floor, string floorName,
            string userName, int siteCode, int cardNumber)
        {
            return NotificationHelpers
                .CreateNotification(site.CustomerId, panel.PartitionId, panelEvent.EventDate.ToUniversalTime().UtcDateTime,
                    panelEvent.EventDate.DateTime, "FLOOR_LOCK_STATE")
                .WithStateVal("UNLOCKED_WITH_CARD").AddPanel(panel).AddFloor(elevator, floor).AddUser(user, card);
        }

        /// <summary>
        /// Unlock without a card: state UNLOCKED_WITHOUT_CARD, with only the panel and floor
        /// attached.
        /// </summary>
        public CreateNotificationContext CreateElevatorFloorUnlockedWithoutCard(IPanelEvent panelEvent, Site site,
            HardwarePanel panel, string panelName, Elevator elevator, string elevatorName, Floor floor, string floorName)
        {
            return NotificationHelpers
                .CreateNotification(site.CustomerId, panel.PartitionId, panelEvent.EventDate.ToUniversalTime().UtcDateTime,
                    panelEvent.EventDate.DateTime, "FLOOR_LOCK_STATE")
                .WithStateVal("UNLOCKED_WITHOUT_CARD").AddPanel(panel).AddFloor(elevator, floor);
        }

        /// <summary>
        /// Ending an override is recorded as FLOOR_OVERRIDE_STATE with state RESUMED. Unlike the
        /// enable methods, it passes no mode or timeout with the state.
        /// </summary>
        public CreateNotificationContext CreateElevatorFloorTzModeOverrideDisabled(IPanelEvent panelEvent, Site site,
            HardwarePanel panel, string panelName, Elevator elevator, string elevatorName, Floor floor, string floorName)
        {
            return NotificationHelpers
                .CreateNotification(site.CustomerId, panel.PartitionId, panelEvent.EventDate.ToUniversalTime().UtcDateTime,
                    panelEvent.EventDate.DateTime, "FLOOR_OVERRIDE_STATE")
                .WithStateVal("RESUMED").AddPanel(panel).AddFloor(elevator, floor);
        }

        /// <summary>
        /// The state is chosen from timeOut alone, while floorTz and timeOut are passed along as
        /// extra state values.
        /// </summary>
        public CreateNotificationContext CreateElevatorFloorTzModeOverrideEnabled(IPanelEvent panelEvent, Site site,
            HardwarePanel panel, string panelName, Elevator elevator, string elevatorName, Floor floor, string floorName,
            FloorTimeZoneMode floorTz, uint timeOut)
        {
            // Because timeOut is unsigned, the only split is zero versus positive. A timeOut of 30
            // gives TIME with 30 attached, and 0 gives MANUAL with 0 attached.
            return NotificationHelpers
                .CreateNotification(site.CustomerId, panel.PartitionId, panelEvent.EventDate.ToUniversalTime().UtcDateTime,
                    panelEvent.EventDate.DateTime, "FLOOR_OVERRIDE_STATE")
                .WithStateVal(timeOut > 0 ? "TIME" : 
                    "MANUAL", floorTz, timeOut).AddPanel(panel).AddFloor(elevator, floor);
        }

        /// <summary>
        /// Always uses state AUTO, whatever timeOut holds. A timeOut of 0 still yields AUTO, not
        /// MANUAL as in the method above.
        /// </summary>
        public CreateNotificationContext CreateElevatorFloorTzModeOverrideEnabledWithAutoResume(IPanelEvent panelEvent, Site site,
            HardwarePanel panel, string panelName, Elevator elevator, string elevatorName, Floor floor, string floorName,
            FloorTimeZoneMode floorTz, uint timeOut)
        {
            return NotificationHelpers
                .CreateNotification(site.CustomerId, panel.PartitionId, panelEvent.EventDate.ToUniversalTime().UtcDateTime,
                    panelEvent.EventDate.DateTime, "FLOOR_OVERRIDE_STATE")
                .WithStateVal("AUTO", floorTz, timeOut).AddPanel(panel).AddFloor(elevator, floor);
        }

        /// <summary>
        /// Schedule mode changes share the FLOOR_TZ_STATE type and differ only in the state string.
        /// This one uses HOLIDAY and passes the mode and timeout with it.
        /// </summary>
        public CreateNotificationContext CreateElevatorFloorHTZModeChanged(IPanelEvent panelEvent, Site site,
            HardwarePanel panel, string panelName, Elevator elevator, string elevatorName, Floor floor, string floorName, 
            FloorTimeZoneMode floorTz, uint timeOut)
        {
            return NotificationHelpers
                .CreateNotification(site.CustomerId, panel.PartitionId, panelEvent.EventDate.ToUniversalTime().UtcDateTime,
                    panelEvent.EventDate.DateTime, "FLOOR_TZ_STATE")
                .WithStateVal("HOLIDAY", floorTz, timeOut).AddPanel(panel).AddFloor(elevator, floor);
        }

        /// <summary>
        /// Builds exactly the same record as CreateElevatorFloorHTZModeChanged for the same
        /// arguments, so the resulting record does not show which of the two produced it.
        /// </summary>
        public CreateNotificationContext CreateElevatorDebugFloorHTZModeChanged(IPanelEvent panelEvent, Site site,
            HardwarePanel panel, string panelName, Elevator elevator, string elevatorName, Floor floor, string floorName,
            FloorTimeZoneMode floorTz, uint timeOut)
        {
            return NotificationHelpers
                .CreateNotification(site.CustomerId, panel.PartitionId, panelEvent.EventDate.ToUniversalTime().UtcDateTime,
                    panelEvent.EventDate.DateTime, "FLOOR_TZ_STATE")
                .WithStateVal("HOLIDAY", floorTz, timeOut).AddPanel(panel).AddFloor(elevator, floor);
        }

        /// <summary>
        /// FLOOR_TZ_STATE with state OTR, again carrying floorTz and timeOut.
        /// </summary>
        public CreateNotificationContext CreateElevatorFloorOTZModeChanged(IPanelEvent panelEvent, Site site,
            HardwarePanel panel, string panelName, Elevator elevator, string elevatorName, Floor floor, string floorName,
            FloorTimeZoneMode floorTz, uint timeOut)
        {
            return NotificationHelpers
                .CreateNotification(site.CustomerId, panel.PartitionId, panelEvent.EventDate.ToUniversalTime().UtcDateTime,
                    panelEvent.EventDate.DateTime, "FLOOR_TZ_STATE")
                .WithStateVal("OTR", floorTz, timeOut).AddPanel(panel).AddFloor(elevator, floor);
        }

        /// <summary>
        /// Produces the same type, state and attached entities as
        /// CreateElevatorFloorOTZModeChanged.
        /// </summary>
        public CreateNotificationContext CreateElevatorDebugFloorOTZModeChanged(IPanelEvent panelEvent, Site site,
            HardwarePanel panel, string panelName, Elevator elevator, string elevatorName, Floor floor, string floorName,
            FloorTimeZoneMode floorTz, uint timeOut)
        {
            return NotificationHelpers
                .CreateNotification(site.CustomerId, panel.PartitionId, panelEvent.EventDate.ToUniversalTime().UtcDateTime,
                    panelEvent.EventDate.DateTime, "FLOOR_TZ_STATE")
                .WithStateVal("OTR", floorTz, timeOut).AddPanel(panel).AddFloor(elevator, floor);
        }

        /// <summary>
        /// FLOOR_TZ_STATE with state SCHEDULE, carrying floorTz and timeOut.
        /// </summary>
        public CreateNotificationContext CreateElevatorFloorTZModeChanged(IPanelEvent panelEvent, Site site,
            HardwarePanel panel, string panelName, Elevator elevator, string elevatorName, Floor floor, string floorName,
            FloorTimeZoneMode floorTz, uint timeOut)
        {
            return NotificationHelpers
                .CreateNotification(site.CustomerId, panel.PartitionId, panelEvent.EventDate.ToUniversalTime().UtcDateTime,
                    panelEvent.EventDate.DateTime, "FLOOR_TZ_STATE")
                .WithStateVal("SCHEDULE", floorTz, timeOut).AddPanel(panel).AddFloor(elevator, floor);
        }

        /// <summary>
        /// Identical output to CreateElevatorFloorTZModeChanged for the same inputs.
        /// </summary>
        public CreateNotificationContext CreateElevatorDebugFloorTZModeChanged(IPanelEvent panelEvent, Site site,
            HardwarePanel panel, string panelName, Elevator elevator, string elevatorName, Floor floor, string floorName,
            FloorTimeZoneMode floorTz, uint timeOut)
        {
            return NotificationHelpers
                .CreateNotification(site.CustomerId, panel.PartitionId, panelEvent.EventDate.ToUniversalTime().UtcDateTime,
                    panelEvent.EventDate.DateTime, "FLOOR_TZ_STATE")
                .WithStateVal("SCHEDULE", floorTz, timeOut).AddPanel(panel).AddFloor(elevator, floor);
        }

        /// <summary>
        /// Reports an expander contact rather than a floor, so only the panel is attached and no
        /// elevator or floor is added. isOpen true gives OPEN and false gives CLOSED, with
        /// deviceIndex and deviceType passed as extra state values in that order.
        /// </summary>
        public CreateNotificationContext
            CreatePanelSlaveDeviceConvertNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel,
                string panelName, DeviceType deviceType, int deviceIndex, bool isOpen)
        {
            return NotificationHelpers
                .CreateNotification(site.CustomerId, panel.PartitionId, panelEvent.EventDate.ToUniversalTime().UtcDateTime,
                    panelEvent.EventDate.DateTime, "EXPANDER_STATUS")
                .WithStateVal(isOpen ? "OPEN" : "CLOSED", deviceIndex, deviceType)
                .AddPanel(panel);
        }
    }
}
