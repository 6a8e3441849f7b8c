/*
 * Turns decoded panel events into notification builders. Every public method takes the event, the
 * site, the panel and whatever door, reader, elevator, input, relay, area, user or card the caller
 * has already resolved, and returns a CreateNotificationContext. Almost every method follows the
 * same path: the customer id comes from the site, the partition id from the panel, and the UTC and
 * local times from the event's offset-bearing date. NotificationHelpers.CreateNotification then
 * opens the record, and the fluent WithStateVal and Add* calls fill in the state value and the
 * linked entities. State values are either fixed labels or are derived from WParam and DParam
 * bits, such as unlock reasons, reader tamper and connection codes, time-zone modes and packed
 * working dates. The injected time provider is the only shared state, and only the firmware-update
 * records use it.
 */
namespace ProtectorNet.Notifications
{
    using Controllers;
    using Controllers.Gen1.Abstract;
    using Db;
    using DateHelpers;
    using ProtectorNet.ByteTools;
    using ProtectorNet.Lang;
    using System;
    using System.Linq;

    /// <summary>
    /// Holds no mutable state: each method reads only its arguments and, for firmware-update
    /// records, the injected clock. Every method reads site, panel and panelEvent without a null
    /// check, so a null for any of them ends in a NullReferenceException before a builder exists.
    /// Door, reader, elevator, user and card are passed straight into the Add* calls, and their
    /// handling of null is up to the builder. The door and elevator overloads of one event build
    /// the same record. The only differences are the type of the attached entity and the order of
    /// the Add* calls.
    /// </summary>
    public class PanelEventNotificationFactory : NotificationFactoryBase
    {
        /// <summary>
        /// Clock used only by the two CreatePanelFirmwareUpdateModeNotification overloads, which
        /// stamp their records with the current time instead of an event date; every other method
        /// ignores it.
        /// </summary>
        private readonly ITimeProvider _timeProvider;

        /// <summary>
        /// Stores the provider as given, with no null check. A null provider is accepted here and
        /// only fails when a firmware-update method later calls UtcNow or Now on it.
        /// </summary>
        public PanelEventNotificationFactory(ITimeProvider timeProvider) {
            _timeProvider = timeProvider;
        }

        /// <summary>
        /// Records that a user changed area. The area's Name becomes the state value, and the
        /// record links the panel, the area, and the user together with the card. area must be
        /// non-null, because its Name is read while the chain is built, after CreateNotification
        /// has already run.
        /// </summary>
        public CreateNotificationContext CreateUserAreaChangedNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, User user, Card card, Area area)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            // Customer and partition come from different objects: the customer from the site, the
            // partition from the panel. A record is therefore filed under the panel's own
            // partition, whatever the site holds.
            int panelPartitionId = panel.PartitionId;
            // ToUniversalTime removes the event's offset, and UtcDateTime gives a DateTime of kind
            // Utc. An event stamped 14:30 at +02:00 becomes 12:30 UTC.
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            // DateTime keeps the clock reading exactly as the panel reported it, with kind
            // Unspecified. In the 14:30 at +02:00 example it stays 14:30, so the two stamps differ
            // by exactly the event's offset.
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "USER_AREA_CHANGED";

            // CreateNotification starts the record from customer, partition, both times and the
            // type string. The chained calls then set the state value and attach entities, and the
            // value of the last call is what the method returns.
            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal(area.Name)
                .AddPanel(panel)
                .AddArea(area)
                .AddUser(user, card);
        }

        public CreateNotificationContext CreateFailedEventNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, Exception ex = null)
        {                        
            string notificationMessage = String.Format(
                Lang.Notifications.InvalidNotificationMessage,
                panel.Id,
                panelEvent.EventType,
                panelEvent.DeviceType,
                panelEvent.WParam,
                panelEvent.DParam
            );

            return null;
        }

        /// <summary>
        /// Fire-alarm input on the panel itself. The caller's already decoded InputStatus is the
        /// only state value, and only the panel is linked. The status method below takes the same
        /// arguments and builds the same shape, so consumers can tell the two apart only by type.
        /// </summary>
        public CreateNotificationContext CreatePanelEventFireAlarmInputChanged(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName, InputStatus inputStatus)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "FIRE_ALARM_INPUT_STATE";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal(inputStatus)
                .AddPanel(panel);
        }
        /// <summary>
        /// Same inputs and state value as the fire-alarm input method. FIRE_ALARM_STATUS is the
        /// only thing that separates the two records downstream, so changing either type string
        /// merges or splits them.
        /// </summary>
        public CreateNotificationContext CreatePanelEventFireAlarmStatusChanged(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName, InputStatus inputStatus)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "FIRE_ALARM_STATUS";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal(inputStatus)
                .AddPanel(panel);
        }

        /// <summary>
        /// External alarm input, built like the fire-alarm records. The InputStatus is the state
        /// value and only the panel is linked, so the record names no particular input.
        /// </summary>
        public CreateNotificationContext CreatePanelEventPanelExternalAlarmStatusInputChanged(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName, InputStatus inputStatus)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "EXTERNAL_ALARM_INPUT_STATE";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal(inputStatus)
                .AddPanel(panel);
        }

        /// <summary>
        /// Auxiliary input change. Unlike the panel-level alarm inputs, it also attaches the
        /// PanelInputConfiguration through AddInput, so the record identifies which input changed.
        /// The state value is still just the InputStatus, and inputName never reaches the record.
        /// </summary>
        public CreateNotificationContext CreatePanelEventAuxInputChanged(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName, PanelInputConfiguration input, string inputName, InputStatus inputStatus)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "INPUT_STATE";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal(inputStatus)
                .AddPanel(panel)
                .AddInput(input);
        }

        /// <summary>
        /// Panel clock report. The event date sets the record times, and the time argument is
        /// stored separately under the TIME label, so the record holds both the moment of the event
        /// and the panel time the caller decoded. It shares PANEL_STATUS with the start and
        /// firmware records, so the first state label is what tells them apart.
        /// </summary>
        public CreateNotificationContext CreatePanelEventReportPanelTime(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName, DateTime time)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "PANEL_STATUS";
            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("TIME", time)
                .AddPanel(panel);
        }

        /// <summary>
        /// Panel start. WParam exactly 0 gives STARTED with COLD, and any other value gives STARTED
        /// with WARM. For example, WParam 0 yields STARTED/COLD and WParam 3 yields STARTED/WARM.
        /// </summary>
        public CreateNotificationContext CreatePanelStartNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "PANEL_STATUS";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("STARTED", (panelEvent.WParam == 0 ? "COLD" :"WARM"))
                .AddPanel(panel);
        }

        /// <summary>
        /// Firmware-update mode record that is built without a panel event, so both times come from
        /// the injected clock. With completed false (the default) the label is
        /// FIRMWARE_UPDATE_MODE; with true it is FIRMWARE_UPDATE_MODE_COMPLETE.
        /// </summary>
        public CreateNotificationContext CreatePanelFirmwareUpdateModeNotification(Guid tenantId, Site site, HardwarePanel panel, string panelName, bool completed = false)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            // UtcNow and Now are read in two separate calls, so with a live clock the two stamps
            // can differ by the time between the calls as well as by the zone offset.
            DateTime eventUTCDate = _timeProvider.UtcNow();
            DateTime eventLocalDate = _timeProvider.Now();
            string notificationType = "PANEL_STATUS";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal(completed?"FIRMWARE_UPDATE_MODE_COMPLETE":"FIRMWARE_UPDATE_MODE")
                .AddPanel(panel);
        }

        /// <summary>
        /// Overload that receives a panel event but still stamps the record with the clock's
        /// current time, not the event date. It always writes FIRMWARE_UPDATE_MODE, so a completion
        /// can only be recorded through the overload above.
        /// </summary>
        public CreateNotificationContext CreatePanelFirmwareUpdateModeNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            // The event's own date is not read here, so two records for the same event built at
            // different moments get different times.
            DateTime eventUTCDate = _timeProvider.UtcNow();
            DateTime eventLocalDate = _timeProvider.Now();
            string notificationType = "PANEL_STATUS";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("FIRMWARE_UPDATE_MODE")
                .AddPanel(panel);
        }

        /// <summary>
        /// Cover state taken from WParam. Exactly 1 maps to CLOSED, and every other value, 0
        /// included, maps to OPEN, so any unexpected code is reported as open.
        /// </summary>
        public CreateNotificationContext CreatePanelEventCoverEventNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "PANEL_COVER";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal(panelEvent.WParam == 1 ? "CLOSED" : "OPEN")
                .AddPanel(panel);
        }

        /// <summary>
        /// Handicap opener relay switched on. It pairs with the relay-off method below: both use
        /// DOOR_AUTOOPENER and the same panel and door links, and they differ only in the ACTIVATED
        /// and DEACTIVATED labels.
        /// </summary>
        public CreateNotificationContext CreateDoorEventDoorHandicapOpenRelayOnNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, DoorBase door, string doorName)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "DOOR_AUTOOPENER";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("ACTIVATED")
                .AddPanel(panel)
                .AddDoor(door);
        }

        /// <summary>
        /// Door unlocked. It shares DOOR_LOCK_STATE with the locked record, so the label alone
        /// tells whether the door was locked or unlocked, and for an unlock, why.
        /// </summary>
        public CreateNotificationContext CreateDoorEventDoorUnlockedNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, DoorBase door, string doorName)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "DOOR_LOCK_STATE";

            // The unlock reason comes from DParam. 1 gives UNLOCKED_BY_MOTION and 2 gives
            // UNLOCKED_BY_FCI. Every other value, 0 included, falls to the default arm and gives
            // plain UNLOCKED.
            string unlockType = panelEvent.DParam switch
            {
                1 => "UNLOCKED_BY_MOTION",
                2 => "UNLOCKED_BY_FCI",
                _ => "UNLOCKED",
            };

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal(unlockType)
                .AddPanel(panel)
                .AddDoor(door);
        }

        /// <summary>
        /// Door contact closed. It is one of several DOOR_CONTACT_STATE records (closed, open, open
        /// with motion, held open, forced open, forced open ended) that share one type and differ
        /// only in the label.
        /// </summary>
        public CreateNotificationContext CreateDoorEventDoorClosedNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, DoorBase door, string doorName)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "DOOR_CONTACT_STATE";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("CLOSED")
                .AddPanel(panel)
                .AddDoor(door);
        }

        /// <summary>
        /// Counterpart of the relay-on method: same type and same panel and door links, with the
        /// DEACTIVATED label.
        /// </summary>
        public CreateNotificationContext CreateDoorEventDoorHandicapOpenRelayOffNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, DoorBase door, string doorName)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "DOOR_AUTOOPENER";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("DEACTIVATED")
                .AddPanel(panel)
                .AddDoor(door);
        }

        /// <summary>
        /// A user triggered an action at a door reader. The record links panel, reader, door, and
        /// the user with the card. The card reaches the record only through AddUser(user, card);
        /// siteCode and cardNumber are not read here.
        /// </summary>
        public CreateNotificationContext CreateReaderEventUserTriggeredAction(IPanelEvent panelEvent, Site site, HardwarePanel panel, User user, Card card, Reader reader, DoorBase door, string readerName, string userName, int siteCode, int cardNumber)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "READER_ACTION";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("USER_TRIGGERED_ACTION")
                .AddPanel(panel)
                .AddReader(reader)
                .AddDoor(door)
                .AddUser(user, card);
        }

        /// <summary>
        /// Elevator form of the user-triggered action. It has the same label and links as the door
        /// overload, with AddElevator in place of AddDoor.
        /// </summary>
        public CreateNotificationContext CreateReaderEventUserTriggeredAction(IPanelEvent panelEvent, Site site, HardwarePanel panel, User user, Card card, Reader reader, Elevator elevator, string readerName, string userName, int siteCode, int cardNumber)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "READER_ACTION";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("USER_TRIGGERED_ACTION")
                .AddPanel(panel)
                .AddReader(reader)
                .AddElevator(elevator)
                .AddUser(user, card);
        }

        /// <summary>
        /// Door locked. It shares DOOR_LOCK_STATE with the unlock record, whose labels also carry
        /// the unlock reason.
        /// </summary>
        public CreateNotificationContext CreateDoorEventDoorLockedNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, DoorBase door, string doorName)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "DOOR_LOCK_STATE";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("LOCKED")
                .AddPanel(panel)
                .AddDoor(door);
        }

        /// <summary>
        /// The reader refused a user's action at a door. Its type, READER_ACTION, is the one used
        /// for triggered and executed actions too, so only USER_ACTION_DENIED separates a refusal
        /// from a success.
        /// </summary>
        public CreateNotificationContext CreateReaderEventUserActionDenied(IPanelEvent panelEvent, Site site, HardwarePanel panel, User user, Card card, Reader reader, DoorBase door, string readerName, string userName, int siteCode, int cardNumber)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "READER_ACTION";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("USER_ACTION_DENIED")
                .AddPanel(panel)
                .AddDoor(door)
                .AddReader(reader)
                .AddUser(user, card)
                ;
        }

        /// <summary>
        /// Elevator form of the denied action: same label and user link, with the elevator attached
        /// instead of a door.
        /// </summary>
        public CreateNotificationContext CreateReaderEventUserActionDenied(IPanelEvent panelEvent, Site site, HardwarePanel panel, User user, Card card, Reader reader, Elevator elevator, string readerName, string userName, int siteCode, int cardNumber)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "READER_ACTION";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("USER_ACTION_DENIED")
                .AddPanel(panel)
                .AddElevator(elevator)
                .AddReader(reader)
                .AddUser(user, card)
                ;
        }

        /// <summary>
        /// Door held open past its allowed time, as reported by the panel. Like the other contact
        /// records, it has a fixed label with no extra state values.
        /// </summary>
        public CreateNotificationContext CreateDoorEventDoorHeldOpenNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, DoorBase door, string doorName)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "DOOR_CONTACT_STATE";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("HELD_OPEN")
                .AddPanel(panel)
                .AddDoor(door);
        }

        /// <summary>
        /// Door opened. DParam 1 marks motion, but the noMotion flag lets the caller suppress it.
        /// DParam 1 with noMotion false gives OPEN_WITH_MOTION, DParam 1 with noMotion true gives
        /// OPEN, and any other DParam gives OPEN whatever the flag.
        /// </summary>
        public CreateNotificationContext CreateDoorEventDoorOpenNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, DoorBase door, string doorName, bool noMotion = false)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "DOOR_CONTACT_STATE";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal(panelEvent.DParam == 1 && !noMotion ? "OPEN_WITH_MOTION" : "OPEN")
                .AddPanel(panel)
                .AddDoor(door);
        }

        /// <summary>
        /// Always writes OPEN_WITH_MOTION without looking at DParam. It serves callers that already
        /// know motion was involved, and it has the same type and links as the general open method.
        /// </summary>
        public CreateNotificationContext CreateDoorEventDoorOpenWithMotionNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, DoorBase door, string doorName)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "DOOR_CONTACT_STATE";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("OPEN_WITH_MOTION")
                .AddPanel(panel)
                .AddDoor(door);
        }

        /// <summary>
        /// Door forced open. It has a fixed label, and unlike the forced-open-ended record it
        /// carries no extra value from DParam.
        /// </summary>
        public CreateNotificationContext CreateDoorEventDoorForcedOpenNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, DoorBase door, string doorName)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "DOOR_CONTACT_STATE";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("FORCED_OPEN")
                .AddPanel(panel)
                .AddDoor(door);
        }

        /// <summary>
        /// Forced-open condition ended. DParam goes into the record raw, as a second state value
        /// after the label, so whatever the panel packed there is kept unchanged and is not
        /// interpreted here.
        /// </summary>
        public CreateNotificationContext CreateDoorEventDoorForcedOpenEndedNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, DoorBase door, string doorName)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "DOOR_CONTACT_STATE";
            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("FORCED_OPEN_ENDED", panelEvent.DParam)
                .AddPanel(panel)
                .AddDoor(door);
        }

        /// <summary>
        /// Exit-button input on a door. The caller's InputStatus is the state value, and the panel
        /// and door are linked.
        /// </summary>
        public CreateNotificationContext CreateDoorEventDoorExitButtonNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, DoorBase door, string doorName, InputStatus inputStatus)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "DOOR_EXITBUTTON";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal(inputStatus)
                .AddPanel(panel)
                .AddDoor(door);
        }

        /// <summary>
        /// An action ran from a reader at a door, with a PanelActionCode stored after
        /// ACTION_EXECUTED. The next overload takes a ReaderSpecialActionCode and otherwise builds
        /// the same record, so only the enum type of the second state value differs.
        /// </summary>
        public CreateNotificationContext CreateReaderUserActionNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, Reader reader, DoorBase door, string readerName, PanelActionCode actionCode)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "READER_ACTION";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("ACTION_EXECUTED", actionCode)
                .AddPanel(panel)
                .AddDoor(door)
                .AddReader(reader)
                ;
        }

        /// <summary>
        /// ReaderSpecialActionCode form of the door action record. Its label, type and links match
        /// the PanelActionCode overload.
        /// </summary>
        public CreateNotificationContext CreateReaderUserActionNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, Reader reader, DoorBase door, string readerName, ReaderSpecialActionCode actionCode)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "READER_ACTION";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("ACTION_EXECUTED", actionCode)
                .AddPanel(panel)
                .AddDoor(door)
                .AddReader(reader)
                ;
        }

        /// <summary>
        /// Elevator form of the executed action, for a PanelActionCode. It attaches the elevator
        /// and reader after the panel.
        /// </summary>
        public CreateNotificationContext CreateReaderUserActionNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, Reader reader, Elevator elevator, string readerName, PanelActionCode actionCode)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "READER_ACTION";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("ACTION_EXECUTED", actionCode)
                .AddPanel(panel)
                .AddElevator(elevator)
                .AddReader(reader)
                ;
        }

        /// <summary>
        /// Builds the same content as CreateReaderUserActionNotification with a door and a
        /// PanelActionCode. The only difference is that the door is added before the panel.
        /// </summary>
        public CreateNotificationContext CreateReaderActionNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, Reader reader, DoorBase door, string readerName, PanelActionCode actionCode)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "READER_ACTION";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("ACTION_EXECUTED", actionCode)
                .AddDoor(door)
                .AddPanel(panel)
                .AddReader(reader);
        }

        /// <summary>
        /// Same content as the ReaderSpecialActionCode door overload of
        /// CreateReaderUserActionNotification, again with the door added first.
        /// </summary>
        public CreateNotificationContext CreateReaderActionNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, Reader reader, DoorBase door, string readerName, ReaderSpecialActionCode actionCode)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "READER_ACTION";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("ACTION_EXECUTED", actionCode)
                .AddDoor(door)
                .AddPanel(panel)
                .AddReader(reader);
        }


        /// <summary>
        /// Reader tamper record, typed READER_STATUS like the connection, data and keypad records.
        /// Each of those is distinguished by its label.
        /// </summary>
        public CreateNotificationContext CreateReaderTamperStatusNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, Reader reader)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "READER_STATUS";

            // The bits of WParam from 8 upward are cast to ReaderTamper, and the low byte is
            // dropped. For example, WParam 0x0100 shifts to 1. Only NotTampered yields
            // TAMPER_NORMAL; every other value, including one with no named member, yields
            // TAMPER_TAMPERED.
            ReaderTamper tamperStatus = (ReaderTamper)(panelEvent.WParam >> 8);

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal(tamperStatus == ReaderTamper.Normal ? "TAMPER_NORMAL" : "TAMPER_TAMPERED")
                .AddPanel(panel)
                .AddReader(reader);
        }

        /// <summary>
        /// Reader connection state. It reads the same WParam bits as the tamper record and maps
        /// each named ReaderConnection member to a label of the same meaning.
        /// </summary>
        public CreateNotificationContext CreateReaderConnectionStatusNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, Reader reader)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "READER_STATUS";

            // All bits above bit 7 are kept, so extra high bits make a value that matches none of
            // the switch cases.
            ReaderConnection connectionStatus = (ReaderConnection)(panelEvent.WParam >> 8);

            // The builder is created and linked first, and the label is added afterwards inside
            // the switch. The method returns re and discards the WithStateVal results, so the
            // label reaches the record only because WithStateVal updates re itself.
            var re = NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .AddPanel(panel)
                .AddReader(reader);

            // There is no default arm. A code matching none of the six cases leaves re with no
            // state value, and it is returned with only the panel and reader attached.
            switch (connectionStatus)
            {
                case ReaderConnection.NoConnection:
                    re.WithStateVal("OFFLINE");
                    break;
                case ReaderConnection.NormalMode:
                    re.WithStateVal("ONLINE");
                    break;
                case ReaderConnection.SecureMode:
                    re.WithStateVal("SECURE");
                    break;
                case ReaderConnection.SecureLoginFail:
                    re.WithStateVal("SECURE_FAIL");
                    break;
                case ReaderConnection.NormalExpectedButSecure:
                    re.WithStateVal("NORMAL_EXPECTED_BUT_SECURE");
                    break;
                case ReaderConnection.SecureExpectedButNormal:
                    re.WithStateVal("SECURE_EXPECTED_BUT_NORMAL");
                    break;
            }

            return re;
        }

        /// <summary>
        /// Reader data-format record. It labels only the two not-encrypted cases and leaves every
        /// other ReaderData value without a state value.
        /// </summary>
        public CreateNotificationContext CreateReaderDataStatusNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, Reader reader)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "READER_STATUS";

            // The extra byte cast keeps only bits 8 to 15 of WParam, unlike the tamper and
            // connection methods, which keep everything above bit 7. For example, WParam 0x010305
            // shifts to 0x0103, and the byte cast leaves 0x03.
            ReaderData dataStatus = (ReaderData)(byte)(panelEvent.WParam >> 8);

            var re = NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .AddPanel(panel)
                .AddReader(reader);

            // Like the connection switch, this one has no default. Any ReaderData value other than
            // the two listed returns the builder with panel and reader but no label.
            switch (dataStatus)
            {
                case ReaderData.NotEncrypted:
                    re.WithStateVal("NOT_ENCRYPTED");
                    break;
                case ReaderData.NotEncryptedKeypad:
                    re.WithStateVal("NOT_ENCRYPTED_KEYPAD");
                    break;
            }

            return re;
        }

        /// <summary>
        /// Elevator form of CreateReaderActionNotification. It adds the elevator first, then the
        /// panel and reader, with the PanelActionCode after ACTION_EXECUTED.
        /// </summary>
        public CreateNotificationContext CreateReaderActionNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, Reader reader, Elevator elevator, string readerName, PanelActionCode actionCode)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "READER_ACTION";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("ACTION_EXECUTED", actionCode)
                .AddElevator(elevator)
                .AddPanel(panel)
                .AddReader(reader);
        }

        /// <summary>
        /// Motion-sensor input at a door. The caller's InputStatus is stored under DOOR_MOTION, a
        /// different type from the OPEN_WITH_MOTION contact label.
        /// </summary>
        public CreateNotificationContext CreateDoorEventDoorMotionNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, DoorBase door, string doorName, InputStatus inputStatus)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "DOOR_MOTION";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal(inputStatus)
                .AddPanel(panel)
                .AddDoor(door)
                ;
        }

        /// <summary>
        /// Door override ended. RESUMED is recorded under DOOR_OVERRIDE_STATE, the same type as the
        /// MANUAL and AUTO override records, and it carries no mode or timeout.
        /// </summary>
        public CreateNotificationContext CreateDoorEventDoorTzModeOverrideDisabledNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, DoorBase door, string doorName)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "DOOR_OVERRIDE_STATE";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("RESUMED")
                .AddPanel(panel)
                .AddDoor(door);
        }

        /// <summary>
        /// Manual override with a timeout. Both the mode and the timeout come from DParam, whereas
        /// the plain manual override below stores a timeout of 0.
        /// </summary>
        public CreateNotificationContext DoorTzModeOverrideEnabled2(IPanelEvent panelEvent, Site site, HardwarePanel panel, DoorBase door, string doorName)
        {
            // The shared byte helper splits DParam using a shift of 16. It returns the timeout as
            // an int and writes the door mode through the out argument, and both are stored after
            // the MANUAL label.
            int tzTimeout = ByteHelpers.ExtractShiftedValues<int, DoorTimeZoneMode>(
                panelEvent.DParam,
                16,
                out DoorTimeZoneMode tzMode
            );

            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "DOOR_OVERRIDE_STATE";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("MANUAL", tzMode, tzTimeout)
                .AddPanel(panel)
                .AddDoor(door);
        }

        /// <summary>
        /// Override that resumes on its own. It stores AUTO with the door mode and a fixed timeout
        /// of 0.
        /// </summary>
        public CreateNotificationContext CreateDoorEventDoorTzModeOverrideEnabledAutoResumeNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, DoorBase door, string doorName)
        {
            // DParam is cast straight to DoorTimeZoneMode with no range check. C# lets an enum
            // hold an unnamed value, so an unexpected code passes through unchanged.
            DoorTimeZoneMode tzMode = (DoorTimeZoneMode)(int)panelEvent.DParam;
    
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;

            string notificationType = "DOOR_OVERRIDE_STATE";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("AUTO", tzMode, 0)
                .AddPanel(panel)
                .AddDoor(door);
        }

        /// <summary>
        /// Manual override without a timeout. It decodes the mode the same way as the auto-resume
        /// method and stores MANUAL with timeout 0. DoorTzModeOverrideEnabled2 is the variant that
        /// takes the timeout from DParam.
        /// </summary>
        public CreateNotificationContext CreateDoorEventDoorTzModeOverrideEnabledNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, DoorBase door, string doorName)
        {
            DoorTimeZoneMode tzMode = (DoorTimeZoneMode)(int)panelEvent.DParam;
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "DOOR_OVERRIDE_STATE";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("MANUAL", tzMode, 0)
                .AddPanel(panel)
                .AddDoor(door);
        }

        /// <summary>
        /// Raw door-contact input state, typed DOOR_CONTACT_INPUT_STATE. This keeps it apart from
        /// the label-based DOOR_CONTACT_STATE records such as CLOSED or FORCED_OPEN.
        /// </summary>
        public CreateNotificationContext CreateDoorEventDoorDoorContactNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, DoorBase door, string doorName, InputStatus inputStatus)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "DOOR_CONTACT_INPUT_STATE";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal(inputStatus)
                .AddPanel(panel)
                .AddDoor(door)
                ;
        }
        /// <summary>
        /// Auto-opener enter-button input. It has its own type, AUTOOPENER_ENTER_INPUT_STATE, so
        /// enter and exit buttons can be filtered separately while both carry just the InputStatus.
        /// </summary>
        public CreateNotificationContext CreateDoorAutoDoorOpenToEnterButtonNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, DoorBase door, string doorName, InputStatus inputStatus)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "AUTOOPENER_ENTER_INPUT_STATE";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal(inputStatus)
                .AddPanel(panel)
                .AddDoor(door)
            ;
        }
        /// <summary>
        /// Auto-opener exit-button input. It is identical to the enter-button record except for the
        /// AUTOOPENER_EXIT_INPUT_STATE type.
        /// </summary>
        public CreateNotificationContext CreateDoorAutoDoorOpenToExitButtonNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, DoorBase door, string doorName, InputStatus inputStatus)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "AUTOOPENER_EXIT_INPUT_STATE";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal(inputStatus)
                .AddPanel(panel)
                .AddDoor(door)
            ;
        }
        /// <summary>
        /// Door security level changed. The state value is the newLevel text as the caller
        /// formatted it, under DOOR_SECURITY_LEVEL.
        /// </summary>
        public CreateNotificationContext CreateDoorSecurityLevelChangedNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, DoorBase door, string doorName, string oldLevel, string newLevel)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "DOOR_SECURITY_LEVEL";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal(newLevel)
                .AddPanel(panel)
                .AddDoor(door);
        }

        /// <summary>
        /// Security level reverted. It uses the same type and stores the level now in force, so in
        /// the record a revert looks the same as a change to that level.
        /// </summary>
        public CreateNotificationContext CreateDoorSecurityLevelRevertedNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, DoorBase door, string doorName, string newLevel)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "DOOR_SECURITY_LEVEL";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal(newLevel)
                .AddPanel(panel)
                .AddDoor(door);
        }

        /// <summary>
        /// Unknown card format at a door, with no bit count. CreateReaderUnknownCardFormat writes
        /// the same label and adds the number of bits as a second value.
        /// </summary>
        public CreateNotificationContext CreateReaderEventReaderUnknownCardFormat(IPanelEvent panelEvent, Site site, HardwarePanel panel, Reader reader, DoorBase door, string readerName)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "READER_CREDENTIAL_ERROR";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("UNKNOWN_CARD_FORMAT")
                .AddPanel(panel)
                .AddDoor(door)
                .AddReader(reader);
        }

        /// <summary>
        /// Elevator form of the unknown-format record without a bit count.
        /// </summary>
        public CreateNotificationContext CreateReaderEventReaderUnknownCardFormat(IPanelEvent panelEvent, Site site, HardwarePanel panel, Reader reader, Elevator elevator, string readerName)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "READER_CREDENTIAL_ERROR";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("UNKNOWN_CARD_FORMAT")
                .AddPanel(panel)
                .AddElevator(elevator)
                .AddReader(reader);
        }

        /// <summary>
        /// Access denied because of the time zone, under READER_ACCESS_DENIED with label WRONG_TZ.
        /// The user and card are attached, and the card numbers arrive only through AddUser.
        /// </summary>
        public CreateNotificationContext CreateReaderEventReaderWrongTimeZoneNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, Reader reader, DoorBase door, Card card, User user, string readerName, string userName, int siteCode, int cardNumber)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "READER_ACCESS_DENIED";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("WRONG_TZ")
                .AddPanel(panel)
                .AddReader(reader)
                .AddDoor(door)
                .AddUser(user, card)
                ;
        }

        /// <summary>
        /// Elevator form of the wrong-time-zone denial. Its parameter order matches the door
        /// overload, with Elevator in the door's place.
        /// </summary>
        public CreateNotificationContext CreateReaderEventReaderWrongTimeZoneNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, Reader reader, Elevator elevator, Card card, User user, string readerName, string userName, int siteCode, int cardNumber)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "READER_ACCESS_DENIED";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("WRONG_TZ")
                .AddPanel(panel)
                .AddReader(reader)
                .AddElevator(elevator)
                .AddUser(user, card)
                ;
        }

        /// <summary>
        /// Access denied for lack of privilege. It has the same type as the other denials and is
        /// told apart by NO_PRIVILEGE.
        /// </summary>
        public CreateNotificationContext CreateReaderEventReaderNoPrivilegeNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, Reader reader, DoorBase door, User user, Card card, string readerName, string userName, int siteCode, int cardNumber)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "READER_ACCESS_DENIED";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("NO_PRIVILEGE")
                .AddPanel(panel)
                .AddReader(reader)
                .AddDoor(door)
                .AddUser(user, card);
        }

        /// <summary>
        /// Elevator form of the no-privilege denial: same label and user link.
        /// </summary>
        public CreateNotificationContext CreateReaderEventReaderNoPrivilegeNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, Reader reader, Elevator elevator, User user, Card card, string readerName, string userName, int siteCode, int cardNumber)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "READER_ACCESS_DENIED";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("NO_PRIVILEGE")
                .AddPanel(panel)
                .AddReader(reader)
                .AddElevator(elevator)
                .AddUser(user, card);
        }

        /// <summary>
        /// Debug battery figures. batteryManagerLevel, totaldiff and vDiff are stored in that order
        /// after BATTERY_INFO, as given, with no scaling, under PANEL_DEBUG.
        /// </summary>
        public CreateNotificationContext CreateEventDebugPanelBatteryInfo(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName, ushort batteryManagerLevel, uint totaldiff, uint vDiff)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "PANEL_DEBUG";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("BATTERY_INFO", batteryManagerLevel, totaldiff, vDiff)
                .AddPanel(panel);
        }

        /// <summary>
        /// First-card-in activated. The site code and card number are read from the card object,
        /// not from the siteCode and cardNumber arguments, so card must be non-null here.
        /// </summary>
        public CreateNotificationContext CreateReaderEventFirstFirstCardInPrivilegeNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, User user, Card card, Reader reader, DoorBase door, string readerName, string userName, int siteCode, int cardNumber)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "READER_ACCESS_GRANTED";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("FIRST_CARD_IN_ACTIVATED", card.SiteCode, card.CardNumber)
                .AddPanel(panel)
                .AddDoor(door)
                .AddReader(reader)
                .AddUser(user, card);
        }

        /// <summary>
        /// Triple-swipe action at a door, with a PanelActionCode. The four
        /// CreateReaderEventTripleSwipeActionActivated overloads cover door or elevator crossed
        /// with PanelActionCode or ReaderSpecialActionCode, and all write TRIPLE_SWIPE_ACTIVATED
        /// plus the code.
        /// </summary>
        public CreateNotificationContext CreateReaderEventTripleSwipeActionActivated(IPanelEvent panelEvent, Site site, HardwarePanel panel, Reader reader, DoorBase door, string readerName, PanelActionCode actionCode, UInt32 wtf)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "READER_TRIPLE_SWIPE";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("TRIPLE_SWIPE_ACTIVATED", actionCode)
                .AddPanel(panel)
                .AddDoor(door)
                .AddReader(reader);
        }

        /// <summary>
        /// UAPM swipe action at a door. It stores the action code under READER_UAPM_SWIPE and names
        /// its panel parameter hardwarePanel, though it is used like panel elsewhere.
        /// </summary>
        public CreateNotificationContext CreateReaderEventUAPMActionActivated(IPanelEvent panelEvent, Site site, HardwarePanel hardwarePanel, Reader reader, DoorBase door, string readerName, PanelActionCode actionCode, UInt32 wtf)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = hardwarePanel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            // As in every other method, the local time here is the panel's own clock reading, not
            // the instant shown in the zone of the machine running the code.
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "READER_UAPM_SWIPE";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("UAPM_SWIPE_ACTIVATED_BY_USER", actionCode)
                .AddPanel(hardwarePanel)
                .AddDoor(door)
                .AddReader(reader);
        }

        /// <summary>
        /// Elevator form of the triple-swipe action, for a PanelActionCode.
        /// </summary>
        public CreateNotificationContext CreateReaderEventTripleSwipeActionActivated(IPanelEvent panelEvent, Site site, HardwarePanel panel, Reader reader, Elevator elevator, string readerName, PanelActionCode actionCode, UInt32 wtf)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "READER_TRIPLE_SWIPE";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("TRIPLE_SWIPE_ACTIVATED", actionCode)
                .AddPanel(panel)
                .AddElevator(elevator)
                .AddReader(reader);
        }

        /// <summary>
        /// Door form of the triple-swipe action, for a ReaderSpecialActionCode.
        /// </summary>
        public CreateNotificationContext CreateReaderEventTripleSwipeActionActivated(IPanelEvent panelEvent, Site site, HardwarePanel panel, Reader reader, DoorBase door, string readerName, ReaderSpecialActionCode actionCode, UInt32 wtf)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "READER_TRIPLE_SWIPE";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("TRIPLE_SWIPE_ACTIVATED", actionCode)
                .AddPanel(panel)
                .AddDoor(door)
                .AddReader(reader);
        }

        /// <summary>
        /// Elevator form of the triple-swipe action, for a ReaderSpecialActionCode.
        /// </summary>
        public CreateNotificationContext CreateReaderEventTripleSwipeActionActivated(IPanelEvent panelEvent, Site site, HardwarePanel panel, Reader reader, Elevator elevator, string readerName, ReaderSpecialActionCode actionCode, UInt32 wtf)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "READER_TRIPLE_SWIPE";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("TRIPLE_SWIPE_ACTIVATED", actionCode)
                .AddPanel(panel)
                .AddElevator(elevator)
                .AddReader(reader);
        }

        /// <summary>
        /// Triple swipe activated by a user. The label is TRIPLE_SWIPE_ACTIVATED_BY_USER with no
        /// action code, and the user and card are linked in place of one.
        /// </summary>
        public CreateNotificationContext CreateReaderEventTripleSwipeActivated(IPanelEvent panelEvent, Site site, HardwarePanel panel, User user, Card card, Reader reader, DoorBase door, string readerName, string userName, int siteCode, UInt32 cardNumber)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "READER_TRIPLE_SWIPE";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("TRIPLE_SWIPE_ACTIVATED_BY_USER")
                .AddPanel(panel)
                .AddDoor(door)
                .AddReader(reader)
                .AddUser(user, card);
        }

        /// <summary>
        /// Elevator form of the user triple-swipe record.
        /// </summary>
        public CreateNotificationContext CreateReaderEventTripleSwipeActivated(IPanelEvent panelEvent, Site site, HardwarePanel panel, User user, Card card, Reader reader, Elevator elevator, string readerName, string userName, int siteCode, UInt32 cardNumber)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "READER_TRIPLE_SWIPE";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("TRIPLE_SWIPE_ACTIVATED_BY_USER")
                .AddPanel(panel)
                .AddElevator(elevator)
                .AddReader(reader)
                .AddUser(user, card);
        }

        /// <summary>
        /// Access denied because the card's security level does not fit, under READER_ACCESS_DENIED
        /// with WRONG_SECURITY_LEVEL.
        /// </summary>
        public CreateNotificationContext CreateReaderEventReaderCardWrongSecurityLevelNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, User user, Card card, Reader reader, DoorBase door, string readerName, string userName, int siteCode, UInt32 cardNumber)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "READER_ACCESS_DENIED";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("WRONG_SECURITY_LEVEL")
                .AddPanel(panel)
                .AddReader(reader)
                .AddDoor(door)
                .AddUser(user, card);
        }

        /// <summary>
        /// Elevator form of the wrong-security-level denial.
        /// </summary>
        public CreateNotificationContext CreateReaderEventReaderCardWrongSecurityLevelNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, User user, Card card, Reader reader, Elevator elevator, string readerName, string userName, int siteCode, UInt32 cardNumber)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "READER_ACCESS_DENIED";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("WRONG_SECURITY_LEVEL")
                .AddPanel(panel)
                .AddReader(reader)
                .AddElevator(elevator)
                .AddUser(user, card)
                ;
        }

        /// <summary>
        /// Card invalid. Unlike the valid-card methods, the stored site code and card number come
        /// from the arguments, so this path never dereferences card itself; the card goes only to
        /// AddUser.
        /// </summary>
        public CreateNotificationContext CreateReaderEventReaderCardInvalidNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, User user, Card card, Reader reader, DoorBase door, string readerName, string userName, int siteCode, UInt32 cardNumber)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "READER_ACCESS_DENIED";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("CARD_INVALID", siteCode, cardNumber)
                .AddPanel(panel)
                .AddReader(reader)
                .AddDoor(door)
                .AddUser(user, card)
                ;
        }

        /// <summary>
        /// Elevator form of the invalid-card record, with the same argument-sourced numbers after
        /// CARD_INVALID.
        /// </summary>
        public CreateNotificationContext CreateReaderEventReaderCardInvalidNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, User user, Card card, Reader reader, Elevator elevator, string readerName, string userName, int siteCode, UInt32 cardNumber)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "READER_ACCESS_DENIED";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("CARD_INVALID", siteCode, cardNumber)
                .AddPanel(panel)
                .AddReader(reader)
                .AddElevator(elevator)
                .AddUser(user, card)
                ;
        }

        /// <summary>
        /// Access granted. The site code and card number are read from card, so a null card throws
        /// while the chain is built, before AddUser is reached.
        /// </summary>
        public CreateNotificationContext CreateReaderEventReaderCardValidNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, Reader reader, DoorBase door, User user, Card card, string readerName, string userName, int siteCode, UInt32 cardNumber)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "READER_ACCESS_GRANTED";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("ACCESS_GRANTED", card.SiteCode, card.CardNumber)
                .AddPanel(panel)
                .AddDoor(door)
                .AddReader(reader)
                .AddUser(user, card)
                ;
        }

        /// <summary>
        /// Elevator form of the granted record. It has the same dependency on a non-null card.
        /// </summary>
        public CreateNotificationContext CreateReaderEventReaderCardValidNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, Reader reader, Elevator elevator, User user, Card card, string readerName, string userName, int siteCode, UInt32 cardNumber)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "READER_ACCESS_GRANTED";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("ACCESS_GRANTED", card.SiteCode, card.CardNumber)
                .AddPanel(panel)
                .AddElevator(elevator)
                .AddReader(reader)
                .AddUser(user, card);
        }

        /// <summary>
        /// Keypad blocked for a while. It is typed READER_STATUS, not an access result, with the
        /// fixed label KEYPAD_BLOCKED.
        /// </summary>
        public CreateNotificationContext CreateReaderEventReaderKeypadBlockedTemperatelyNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, Reader reader, DoorBase door, string readerName)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "READER_STATUS";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("KEYPAD_BLOCKED")
                .AddPanel(panel)
                .AddDoor(door)
                .AddReader(reader)
                ;
        }

        /// <summary>
        /// Elevator form of the keypad-blocked record.
        /// </summary>
        public CreateNotificationContext CreateReaderEventReaderKeypadBlockedTemperatelyNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, Reader reader, Elevator elevator, string readerName)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "READER_STATUS";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("KEYPAD_BLOCKED")
                .AddPanel(panel)
                .AddElevator(elevator)
                .AddReader(reader)
                ;
        }

        /// <summary>
        /// Wrong PIN at a door. DParam goes raw into the record as a second value after
        /// INCORRECT_PIN and is not interpreted here.
        /// </summary>
        public CreateNotificationContext CreateReaderEventReaderPinIncorrectNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, Reader reader, DoorBase door, string readerName)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "READER_ACCESS_DENIED";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("INCORRECT_PIN", panelEvent.DParam)
                .AddPanel(panel)
                .AddDoor(door)
                .AddReader(reader)
                ;
        }

        /// <summary>
        /// Elevator form of the wrong-PIN record. It writes the INCORRECT_PIN label alone, with no
        /// DParam value.
        /// </summary>
        public CreateNotificationContext CreateReaderEventReaderPinIncorrectNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, Reader reader, Elevator elevator, string readerName)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "READER_ACCESS_DENIED";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("INCORRECT_PIN")
                .AddPanel(panel)
                .AddElevator(elevator)
                .AddReader(reader)
                ;

        }

        /// <summary>
        /// Debug reader record whose label is supplied by the caller in stateVal, followed by the
        /// card number. This factory imposes no fixed label here, so the caller controls what
        /// READER_DEBUG records say.
        /// </summary>
        public CreateNotificationContext CreateReaderEventDebugReaderExtraInfoNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, Reader reader, String stateVal, UInt32 cardNumber)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "READER_DEBUG";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal(stateVal, cardNumber)
                .AddPanel(panel)
                .AddReader(reader)
                ;
        }

        /// <summary>
        /// Holiday time-zone mode change on a door. It stores HOLIDAY with the mode cast straight
        /// from DParam and a timeout of 0, under DOOR_TZ_STATE.
        /// </summary>
        public CreateNotificationContext CreateDoorEventDoorHTZModeChangedNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, DoorBase door, string doorName)
        {
            DoorTimeZoneMode tzMode = (DoorTimeZoneMode)(int)panelEvent.DParam;

            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "DOOR_TZ_STATE";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("HOLIDAY", tzMode, 0)
                .AddPanel(panel)
                .AddDoor(door)
                ;
        }

        /// <summary>
        /// The debug variant builds exactly the same record as the holiday method above, so the
        /// result does not show that it came from a debug event.
        /// </summary>
        public CreateNotificationContext CreateDoorEventDebugDoorHTZModeChangedNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, DoorBase door, string doorName)
        {
            DoorTimeZoneMode tzMode = (DoorTimeZoneMode)(int)panelEvent.DParam;

            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "DOOR_TZ_STATE";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("HOLIDAY", tzMode, 0)
                .AddPanel(panel)
                .AddDoor(door)
                ;
        }

        /// <summary>
        /// Scheduled time-zone mode change. It is the only door mode method that chooses between
        /// two enums according to the panel model.
        /// </summary>
        public CreateNotificationContext CreateDoorEventDoorTZModeChangedNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, DoorBase door, string doorName)
        {
            // The event's session decides, through PanelModelHelpers, whether the panel supports
            // unmanaged doors. That choice picks which enum DParam is read as, so the same number
            // can yield different names.
            bool dtimesupport = PanelModelHelpers.SupportForUnmanagedDoors(PanelModelHelpers.Has(panelEvent.Session));

            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "DOOR_TZ_STATE";

            // The mode is written as text. Enum.ToString gives the member name, or the number in
            // digits when DParam matches no member, so an unnamed value 42 becomes "42". The other
            // mode methods pass the enum value itself.
            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("SCHEDULE", dtimesupport ? ((UnmanagedDoorTimeZoneMode)panelEvent.DParam).ToString() : ((DoorTimeZoneMode)panelEvent.DParam).ToString(), 0)
                .AddPanel(panel)
                .AddDoor(door)
                ;
        }

        /// <summary>
        /// Debug variant of the schedule change. It always reads DParam as DoorTimeZoneMode,
        /// without the unmanaged-door check the main method makes.
        /// </summary>
        public CreateNotificationContext CreateDoorEventDebugDoorTZModeChangedNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, DoorBase door, string doorName)
        {
            DoorTimeZoneMode tzMode = (DoorTimeZoneMode)(int)panelEvent.DParam;

            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "DOOR_TZ_STATE";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("SCHEDULE", tzMode, 0)
                .AddPanel(panel)
                .AddDoor(door)
                ;
        }

        /// <summary>
        /// OTR mode change. It stores the OTR label with the mode cast from DParam and timeout 0,
        /// under the shared DOOR_TZ_STATE type.
        /// </summary>
        public CreateNotificationContext CreateDoorEventDoorOTZModeChangedNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, DoorBase door, string doorName)
        {
            DoorTimeZoneMode tzMode = (DoorTimeZoneMode)(int)panelEvent.DParam;
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;

            string notificationType = "DOOR_TZ_STATE";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("OTR", tzMode, 0)
                .AddPanel(panel)
                .AddDoor(door)
                ;
        }

        /// <summary>
        /// Debug variant of the OTR change. Its output is identical to the method above.
        /// </summary>
        public CreateNotificationContext CreateDoorEventDebugDoorOTZModeChangedNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, DoorBase door, string doorName)
        {
            DoorTimeZoneMode tzMode = (DoorTimeZoneMode)(int)panelEvent.DParam;
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;

            string notificationType = "DOOR_TZ_STATE";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("OTR", tzMode, 0)
                .AddPanel(panel)
                .AddDoor(door);
        }

        public CreateNotificationContext CreateDoorEventDoorTZStartNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, DoorBase door, string doorName)
        {
            return null;
        }

        public CreateNotificationContext CreateDoorEventDebugDoorTZStartNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, DoorBase door, string doorName)
        {
            return null;
        }

        /// <summary>
        /// REX denied, as a door debug record. Only the panel is linked, so the door passed in does
        /// not appear in the record.
        /// </summary>
        public CreateNotificationContext CreateDoorEventDebugDoorRequestToExitIsDeniedNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, DoorBase door, string doorName)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "DOOR_DEBUG";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("REX_DENIED")
                .AddPanel(panel);
        }

        /// <summary>
        /// Panel debug switched on, under PANEL_DEBUG. It pairs with the end method below, which
        /// writes DEBUG_DEACTIVATED.
        /// </summary>
        public CreateNotificationContext CreatePanelEventDebugPanelStartNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "PANEL_DEBUG";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("DEBUG_ACTIVATED")
                .AddPanel(panel);
        }

        /// <summary>
        /// Panel debug switched off. It has the same type and panel link as the start record.
        /// </summary>
        public CreateNotificationContext CreatePanelEventDebugPanelEndNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "PANEL_DEBUG";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("DEBUG_DEACTIVATED")
                .AddPanel(panel);
        }

        public CreateNotificationContext CreatePanelEventDebugPanelCoverNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName)
        {
            return null;
        }

        public CreateNotificationContext CreateReaderEventDebugReaderCorrectPasswordNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, Reader reader, string readerName)
        {
            return null;
        }

        public CreateNotificationContext CreateReaderEventDebugReaderKeypadNumberNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, Reader reader, string readerName)
        {
            return null;
        }

        public CreateNotificationContext CreateReaderEventDebugReaderWrongPasswordNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, Reader reader, string readerName)
        {
            return null;
        }

        public CreateNotificationContext CreatePanelEventDebugFlashBufferSetFreeByTimeOutNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName)
        {
            return null;
        }


        /// <summary>
        /// User holiday time-zone mode for debugging. WParam is cast to UserTimeZoneMode with no
        /// range check and stored after USER_HTZ_MODE.
        /// </summary>
        public CreateNotificationContext CreateUserEventDebugUserHolidayTimeZoneModeNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "PANEL_DEBUG";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("USER_HTZ_MODE", (UserTimeZoneMode)panelEvent.WParam)
                .AddPanel(panel);
        }

        public CreateNotificationContext CreateUserEventDebugUserExpectingPinNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName)
        {
            return null;
        }

        /// <summary>
        /// User holiday group index for debugging. WParam is stored raw after USER_HG.
        /// </summary>
        public CreateNotificationContext CreateUserEventDebugUserHolidayGroupIndexNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "PANEL_DEBUG";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("USER_HG", panelEvent.WParam)
                .AddPanel(panel);
        }

        /// <summary>
        /// User time-zone mode for debugging. It decodes WParam the same way as the holiday-mode
        /// record but labels it USER_TZ_MODE.
        /// </summary>
        public CreateNotificationContext CreateUserEventDebugUserTimeZoneModeNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "PANEL_DEBUG";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("USER_TZ_MODE", (UserTimeZoneMode)panelEvent.WParam)
                .AddPanel(panel);
        }

        /// <summary>
        /// Last working date violation. The date is unpacked from DParam in one of two layouts,
        /// chosen by firmware date, and stored as text under READER_DEBUG.
        /// </summary>
        public CreateNotificationContext CreateUserEventDebugUserLastWorkingDateViolationNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName)
        {
            // Only hour gets the initial 0. year, month and day are assigned in both branches
            // below, which the compiler's definite-assignment check requires.
            uint year,
                month,
                day,
                hour = 0;

            // seconds also starts at 0, so the older layout, which carries no time of day, prints
            // 0:0 after the date.
            uint seconds = 0;

            // The layout depends on the firmware build date. From a build-date year of 2018 on,
            // DParam holds bit-packed date and time fields; before that, whole bytes hold year,
            // month and day. Session and its Version are read without checks, so both must be set
            // on the event.
            if (panelEvent.Session.Version.FirmwareDate.Year >= 2018)
            {
                // Everything above bit 16 is the year offset from 2000. It has no mask, so any
                // higher bits add to the year.
                year = (panelEvent.DParam >> 17) + 2000;
                // Bits 13 to 16 form a four-bit field, so month can range from 0 to 15, and
                // nothing limits it to 12.
                month = (panelEvent.DParam >> 13) & 0x0F;
                // Bits 8 to 12 form a five-bit field, so day ranges from 0 to 31.
                day = (panelEvent.DParam >> 8) & 0x1F;
                // Bits 3 to 7 form a five-bit field, so hour ranges from 0 to 31.
                hour = (panelEvent.DParam >> 3) & 0x1F;
                // Bits 0 to 2 count tens of seconds, so 0 to 7 becomes 0 to 70. For example, a low
                // byte of 0x53 gives hour 10 (bits 3 to 7 are 01010) and seconds 3 × 10 = 30.
                seconds = (panelEvent.DParam & 0x07) * 10;
            }
            else
            {
                // In the older layout the top byte is the year offset from 2000, the next byte the
                // month and the third byte the day. The low byte is ignored, and each field can
                // range up to 255.
                year = (panelEvent.DParam >> 24) + 2000;
                month = (panelEvent.DParam >> 16) & 0xFF;
                day = (panelEvent.DParam >> 8) & 0xFF;
            }

            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "READER_DEBUG";

            // The fields are joined as text without zero padding, and the seconds value follows
            // the colon, so hour 10 with seconds 30 prints as 10:30 after the date part. No
            // DateTime is built, so out-of-range fields are stored as they are instead of
            // throwing.
            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("INVALID_LAST_WORK_DATE", $"{year}-{month}-{day} {hour}:{seconds}")
                .AddPanel(panel);
        }

        /// <summary>
        /// Start working date violation. It decodes exactly like the last-working-date method and
        /// differs only in the INVALID_START_WORK_DATE label.
        /// </summary>
        public CreateNotificationContext CreateUserEventDebugUserStartWorkingDateViolationNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName)
        {
            // As in the last-working-date method, only hour starts at 0; year, month and day get
            // values in both branches.
            uint year,
                month,
                day,
                hour = 0;

            uint seconds = 0;

            // The same firmware build-date test picks the packed layout (bit fields, with time) or
            // the older byte layout (date only).
            if (panelEvent.Session.Version.FirmwareDate.Year >= 2018)
            {
                year = (panelEvent.DParam >> 17) + 2000;
                month = (panelEvent.DParam >> 13) & 0x0F;
                day = (panelEvent.DParam >> 8) & 0x1F;
                hour = (panelEvent.DParam >> 3) & 0x1F;
                seconds = (panelEvent.DParam & 0x07) * 10;
            }
            else
            {
                year = (panelEvent.DParam >> 24) + 2000;
                month = (panelEvent.DParam >> 16) & 0xFF;
                day = (panelEvent.DParam >> 8) & 0xFF;
            }

            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "READER_DEBUG";

            // The same unpadded text format as the last-working-date record, with 0:0 after the
            // date for older firmware.
            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("INVALID_START_WORK_DATE", $"{year}-{month}-{day} {hour}:{seconds}")
                .AddPanel(panel);
        }

        public CreateNotificationContext CreateUserEventDebugUserIsMasterNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName)
        {
            return null;
        }


        /// <summary>
        /// Card refused because its start working date has not been reached. It links only the
        /// panel, reader and user with card, and has no door or elevator parameter.
        /// </summary>
        public CreateNotificationContext CreateReaderEventReaderCardStartWorkingDateInvalidNotificaiton(IPanelEvent panelEvent, Site site, HardwarePanel panel, User user, Card card, Reader reader, string readerName, string userName, int siteCode, int cardNumber)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "READER_ACCESS_DENIED";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("INVALID_START_WORK_DATE")
                .AddPanel(panel)
                .AddReader(reader)
                .AddUser(user, card);
        }

        /// <summary>
        /// Card refused because its last working date has passed, at a door. Its label matches the
        /// debug record's INVALID_LAST_WORK_DATE but its type is READER_ACCESS_DENIED.
        /// </summary>
        public CreateNotificationContext CreateReaderEventReaderCardLastWorkingDateInvalidNotificaiton(IPanelEvent panelEvent, Site site, HardwarePanel panel, User user, Card card, Reader reader, DoorBase door, string readerName, string userName, int siteCode, int cardNumber)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "READER_ACCESS_DENIED";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("INVALID_LAST_WORK_DATE")
                .AddPanel(panel)
                .AddReader(reader)
                .AddDoor(door)
                .AddUser(user, card);
        }

        /// <summary>
        /// Elevator form of the last-working-date refusal.
        /// </summary>
        public CreateNotificationContext CreateReaderEventReaderCardLastWorkingDateInvalidNotificaiton(IPanelEvent panelEvent, Site site, HardwarePanel panel, User user, Card card, Reader reader, Elevator elevator, string readerName, string userName, int siteCode, int cardNumber)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "READER_ACCESS_DENIED";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("INVALID_LAST_WORK_DATE")
                .AddPanel(panel)
                .AddReader(reader)
                .AddElevator(elevator)
                .AddUser(user, card);
        }

        /// <summary>
        /// Master card used at a door. The siteCode and cardNumber arguments are stored after
        /// MASTER, so card is not dereferenced here.
        /// </summary>
        public CreateNotificationContext CreateReaderEventReaderCardMasterNotificaiton(IPanelEvent panelEvent, Site site, HardwarePanel panel, User user, Card card, Reader reader, DoorBase door, string readerName, string userName, int siteCode, int cardNumber)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "READER_ACCESS_GRANTED";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("MASTER", siteCode, cardNumber)
                .AddPanel(panel)
                .AddDoor(door)
                .AddReader(reader)
                .AddUser(user, card);
        }

        /// <summary>
        /// Elevator form of the master-card record, using the argument values in the same way.
        /// </summary>
        public CreateNotificationContext CreateReaderEventReaderCardMasterNotificaiton(IPanelEvent panelEvent, Site site, HardwarePanel panel, User user, Card card, Reader reader, Elevator elevator, string readerName, string userName, int siteCode, int cardNumber)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "READER_ACCESS_GRANTED";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("MASTER", siteCode, cardNumber)
                .AddPanel(panel)
                .AddElevator(elevator)
                .AddReader(reader)
                .AddUser(user, card);
        }

        /// <summary>
        /// The card was read and the reader now waits for a PIN. It is typed READER_STATUS, since
        /// no access decision has been made yet, and the user and card are linked.
        /// </summary>
        public CreateNotificationContext CreateReaderEventReaderCardExpectPinNotificaiton(IPanelEvent panelEvent, Site site, HardwarePanel panel, Reader reader, DoorBase door, User user, Card card, string readerName, string userName)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "READER_STATUS";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("PIN_EXPECTED")
                .AddPanel(panel)
                .AddDoor(door)
                .AddReader(reader)
                .AddUser(user, card);
        }

        /// <summary>
        /// Elevator form of the PIN-expected record.
        /// </summary>
        public CreateNotificationContext CreateReaderEventReaderCardExpectPinNotificaiton(IPanelEvent panelEvent, Site site, HardwarePanel panel, Reader reader, Elevator elevator, User user, Card card, string readerName, string userName)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "READER_STATUS";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("PIN_EXPECTED")
                .AddPanel(panel)
                .AddElevator(elevator)
                .AddReader(reader)
                .AddUser(user, card);
        }

        /// <summary>
        /// PIN accepted. The null-conditional reads let card be null: the site code and card number
        /// then fall back to 0, so the stored values are 0 and 0 without an exception.
        /// </summary>
        public CreateNotificationContext CreateReaderEventReaderCardPinValidNotificaiton(IPanelEvent panelEvent, Site site, HardwarePanel panel, Reader reader, DoorBase door, User user, Card card, string readerName, string userName, int pinNumber)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "READER_ACCESS_GRANTED";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("PIN_VALID", card?.SiteCode ?? 0, card?.CardNumber ?? 0)
                .AddPanel(panel)
                .AddDoor(door)
                .AddReader(reader)
                .AddUser(user, card);
        }

        /// <summary>
        /// Elevator form of the PIN-accepted record, with the same fallback to 0 when card is null.
        /// </summary>
        public CreateNotificationContext CreateReaderEventReaderCardPinValidNotificaiton(IPanelEvent panelEvent, Site site, HardwarePanel panel, Reader reader, Elevator elevator, User user, Card card, string readerName, string userName, int pinNumber)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "READER_ACCESS_GRANTED";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("PIN_VALID", card?.SiteCode ?? 0, card?.CardNumber ?? 0)
                .AddPanel(panel)
                .AddElevator(elevator)
                .AddReader(reader)
                .AddUser(user, card);
        }

        /// <summary>
        /// User time-zone index for debugging. WParam is stored raw after USER_TZ_INDEX under
        /// PANEL_DEBUG.
        /// </summary>
        public CreateNotificationContext CreateUserEventDebugUserTimeZoneIndex(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "PANEL_DEBUG";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("USER_TZ_INDEX", panelEvent.WParam)
                .AddPanel(panel);
        }

        /// <summary>
        /// Relay output change. DParam is reduced to ON or OFF and the relay configuration is
        /// linked through AddOutput; relayName does not reach the record.
        /// </summary>
        public CreateNotificationContext CreatePanelEventRelayChanged(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName, PanelRelayConfiguration relay, string relayName)
        {
            // The initial 0 is always overwritten, because an out argument has to be assigned by
            // the method it is passed to.
            byte inputState = 0;
            // The helper's int result is discarded; only the byte it writes to inputState is used.
            // It splits DParam using a shift of 8.
            ByteHelpers.ExtractShiftedValues<int, byte>(panelEvent.DParam, 8, out inputState);

            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "OUTPUT_STATE";

            // Any nonzero byte counts as ON, so 1 and 255 both give ON and only 0 gives OFF.
            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal(inputState != 0 ? "ON" : "OFF")
                .AddPanel(panel)
                .AddOutput(relay);
        }

        /// <summary>
        /// A card was read in a card format that is locked, at a door. The caller's formatted card
        /// number text is stored after LOCKED_CARD_FORMAT.
        /// </summary>
        public CreateNotificationContext CreateReaderLockedCardFormatNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, Reader reader, DoorBase door, string readerName, string cardNumberFormatted)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "READER_CREDENTIAL_ERROR";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("LOCKED_CARD_FORMAT", cardNumberFormatted)
                .AddPanel(panel)
                .AddDoor(door)
                .AddReader(reader)
                ;
        }

        /// <summary>
        /// Elevator form of the locked-format record.
        /// </summary>
        public CreateNotificationContext CreateReaderLockedCardFormatNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, Reader reader, Elevator elevator, string readerName, string cardNumberFormatted)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "READER_CREDENTIAL_ERROR";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("LOCKED_CARD_FORMAT", cardNumberFormatted)
                .AddPanel(panel)
                .AddElevator(elevator)
                .AddReader(reader)
                ;
        }

        /// <summary>
        /// Unknown card format with the bit count stored as a second value. The older
        /// CreateReaderEventReaderUnknownCardFormat writes the same label without it.
        /// </summary>
        public CreateNotificationContext CreateReaderUnknownCardFormat(IPanelEvent panelEvent, Site site, HardwarePanel panel, Reader reader, DoorBase door, string readerName, int numberOfBits)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "READER_CREDENTIAL_ERROR";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("UNKNOWN_CARD_FORMAT", numberOfBits) 
                .AddPanel(panel)
                .AddDoor(door)
                .AddReader(reader);
        }

        /// <summary>
        /// Elevator form of the unknown-format record with bit count.
        /// </summary>
        public CreateNotificationContext CreateReaderUnknownCardFormat(IPanelEvent panelEvent, Site site, HardwarePanel panel, Reader reader, Elevator elevator, string readerName, int numberOfBits)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "READER_CREDENTIAL_ERROR";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("UNKNOWN_CARD_FORMAT", numberOfBits)
                .AddPanel(panel)
                .AddElevator(elevator)
                .AddReader(reader);
        }

        /// <summary>
        /// Anti-passback rule broken and entry refused, under READER_APB_STATUS with label
        /// APB_VIOLATED_NOT_ALLOWED.
        /// </summary>
        public CreateNotificationContext CreateReaderApbViolatedNotAllowedNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, User user, Card card, Reader reader, DoorBase door,string readerName, string userName, int siteCode, int cardNumber)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "READER_APB_STATUS";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("APB_VIOLATED_NOT_ALLOWED")
                .AddPanel(panel)
                .AddDoor(door)
                .AddReader(reader)
                .AddUser(user, card);
        }

        /// <summary>
        /// Elevator form of the refused anti-passback record.
        /// </summary>
        public CreateNotificationContext CreateReaderApbViolatedNotAllowedNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, User user, Card card, Reader reader, Elevator elevator, string readerName, string userName, int siteCode, int cardNumber)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "READER_APB_STATUS";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("APB_VIOLATED_NOT_ALLOWED")
                .AddPanel(panel)
                .AddElevator(elevator)
                .AddReader(reader)
                .AddUser(user, card);
        }

        /// <summary>
        /// Anti-passback rule broken but entry still allowed. It has the same type as the refusal
        /// and is told apart only by APB_VIOLATED_ALLOWED.
        /// </summary>
        public CreateNotificationContext CreateReaderApbViolatedButAllowedNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, User user, Card card, Reader reader, DoorBase door, string readerName, string userName, int siteCode, int cardNumber)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "READER_APB_STATUS";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("APB_VIOLATED_ALLOWED")
                .AddPanel(panel)
                .AddReader(reader)
                .AddDoor(door)
                .AddUser(user, card);
        }

        /// <summary>
        /// Elevator form of the allowed anti-passback record.
        /// </summary>
        public CreateNotificationContext CreateReaderApbViolatedButAllowedNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, User user, Card card, Reader reader, Elevator elevator, string readerName, string userName, int siteCode, int cardNumber)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "READER_APB_STATUS";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("APB_VIOLATED_ALLOWED")
                .AddPanel(panel)
                .AddReader(reader)
                .AddElevator(elevator)
                .AddUser(user, card);
        }

        /// <summary>
        /// Door banned from unlocking, recorded as an access denial with the MAN_TRAP label, with
        /// the user and card linked.
        /// </summary>
        public CreateNotificationContext CreateReaderDoorBannedFromUnlockingNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, User user, Card card, Reader reader, DoorBase door, string readerName, string userName, int siteCode, int cardNumber)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "READER_ACCESS_DENIED";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("MAN_TRAP")
                .AddPanel(panel)
                .AddReader(reader)
                .AddDoor(door)
                .AddUser(user, card)
                ;
        }

        /// <summary>
        /// Elevator form of the MAN_TRAP denial.
        /// </summary>
        public CreateNotificationContext CreateReaderDoorBannedFromUnlockingNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, User user, Card card, Reader reader, Elevator elevator, string readerName, string userName, int siteCode, int cardNumber)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "READER_ACCESS_DENIED";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("MAN_TRAP")
                .AddPanel(panel)
                .AddReader(reader)
                .AddElevator(elevator)
                .AddUser(user, card)
                ;
        }

        /// <summary>
        /// Input that forbids unlocking a door. Its InputStatus is stored under
        /// MAN_TRAP_INPUT_STATE, separate from the MAN_TRAP denial label.
        /// </summary>
        public CreateNotificationContext CreateDoorForbidToUnlockInputNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, DoorBase door, string doorName, InputStatus inputStatus)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "MAN_TRAP_INPUT_STATE";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal(inputStatus)
                .AddPanel(panel)
                .AddDoor(door);
        }

        public CreateNotificationContext CreatePanelActionFinishedNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName)
        {
            return null;
        }

        public CreateNotificationContext CreatePanelActionStartedNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName)
        {
            return null;
        }
        /// <summary>
        /// Scheduled time-zone mode change on a relay. The caller has already decoded the
        /// OutputTimeZoneMode, which is stored after SCHEDULE with timeout 0 under OUTPUT_TZ_STATE.
        /// </summary>
        public CreateNotificationContext EventDebugPanelRelayTZModeChanged(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName, PanelRelayConfiguration relay, string relayName, OutputTimeZoneMode tzMode)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "OUTPUT_TZ_STATE";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("SCHEDULE", tzMode, 0)
                .AddPanel(panel)
                .AddOutput(relay);
        }

        /// <summary>
        /// Holiday mode change on a relay. It is the same record as the schedule one, with the
        /// HOLIDAY label.
        /// </summary>
        public CreateNotificationContext EventDebugPanelRelayHTZModeChanged(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName, PanelRelayConfiguration relay, string relayName, OutputTimeZoneMode tzMode)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "OUTPUT_TZ_STATE";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("HOLIDAY", tzMode, 0)
                .AddPanel(panel)
                .AddOutput(relay);
        }

        /// <summary>
        /// Relay mode change caused by an action. It has the ACTION label and otherwise matches the
        /// schedule and holiday relay records.
        /// </summary>
        public CreateNotificationContext EventDebugPanelRelayTZModeChangedByAction(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName, PanelRelayConfiguration relay, string relayName, OutputTimeZoneMode tzMode)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "OUTPUT_TZ_STATE";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("ACTION", tzMode, 0)
                .AddPanel(panel)
                .AddOutput(relay);
        }

        /// <summary>
        /// Scheduled time-zone mode change on an input, with the mode and timeout 0 stored under
        /// INPUT_TZ_STATE and the input configuration linked.
        /// </summary>
        public CreateNotificationContext EventDebugPanelInputTZModeChanged(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName, PanelInputConfiguration input, string inputName, InputTimeZoneMode tzMode)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "INPUT_TZ_STATE";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("SCHEDULE", tzMode, 0)
                .AddPanel(panel)
                .AddInput(input);
        }
        /// <summary>
        /// Holiday mode change on an input. It mirrors the schedule input record with the HOLIDAY
        /// label.
        /// </summary>
        public CreateNotificationContext EventDebugPanelInputHTZModeChanged(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName, PanelInputConfiguration input, string inputName, InputTimeZoneMode tzMode)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "INPUT_TZ_STATE";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("HOLIDAY", tzMode, 0)
                .AddPanel(panel)
                .AddInput(input);
        }

        /// <summary>
        /// System power status. The enum and the raw ADC reading are stored after POWER_STATUS, and
        /// the reading is not scaled or checked here.
        /// </summary>
        public CreateNotificationContext CreatePanelEventPanelSystemPowerStatus(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName, SystemPowerStatus sysPowerStatus, UInt32 sysAdcValue)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "PANEL_STATUS";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("POWER_STATUS", sysPowerStatus, sysAdcValue)
                .AddPanel(panel)
                ;
        }

        /// <summary>
        /// Battery state. The state values are stored as status, then charge mode, then ADC value,
        /// which is not the order of the parameters, so anything reading the values by position
        /// must follow the call here.
        /// </summary>
        public CreateNotificationContext CreatePanelEventPanelBatteryStatus(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName, BatteryStatus batteryStatus, UInt32 batteryPowerAdcValue, BatteryChargeMode batteryChargeMode)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "PANEL_BATTERY_STATE";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("BATTERY_STATUS", batteryStatus, batteryChargeMode, batteryPowerAdcValue)
                .AddPanel(panel);
        }

        /// <summary>
        /// Panel database mismatch. WParam and DParam are stored raw after the label, so this
        /// record keeps the event's parameters uninterpreted.
        /// </summary>
        public CreateNotificationContext CreatePanelDatabaseMismatchNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "PANEL_ERROR";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("PANEL_DATABASE_MISMATCH", panelEvent.WParam, panelEvent.DParam)
                .AddPanel(panel);
        }

        /// <summary>
        /// Expander status. Only Online gives ONLINE, and every other ExpanderStatus gives OFFLINE;
        /// expanderIndex is stored as a second value so the record names the expander.
        /// </summary>
        public CreateNotificationContext CreatePanelExpanderStatus(IPanelEvent panelEvent, Site site, HardwarePanel panel, int expanderIndex, Controllers.Gen1.Status.ExpanderStatus status)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "PANEL_EXPANDER_STATUS";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal(status == Controllers.Gen1.Status.ExpanderStatus.Online ? "ONLINE" : "OFFLINE", expanderIndex)
                .AddPanel(panel);
        }

        /// <summary>
        /// Panel reboot, typed PANEL_DEBUG rather than the PANEL_STATUS used by the start record.
        /// WParam is stored raw after RESTARTED.
        /// </summary>
        public CreateNotificationContext CreatePanelEventReboot(IPanelEvent panelEvent, Site site, HardwarePanel panel)
        {
            //Get stateVal setup from enum and field
            int CustomerId = site.CustomerId;
            int panelPartitionId = panel.PartitionId;
            DateTime eventUTCDate = panelEvent.EventDate.ToUniversalTime().UtcDateTime;
            DateTime eventLocalDate = panelEvent.EventDate.DateTime;
            string notificationType = "PANEL_DEBUG";

            return NotificationHelpers.CreateNotification(CustomerId, panelPartitionId, eventUTCDate, eventLocalDate, notificationType)
                .WithStateVal("RESTARTED", panelEvent.WParam)
                .AddPanel(panel);
        }
    }
}
