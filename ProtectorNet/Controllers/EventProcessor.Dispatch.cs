/*
 * The entry points of the event processor: the services its handlers use, the hand-off of each
 * panel event to the handler for its source (panel, door or reader), the panel-time notification, and
 * the camera link of a door notification. Events from sources with no handler go to
 * HandleUnknownEvent, which logs them and raises nothing.
 */
using Microsoft.Extensions.Logging;
using ProtectorNet.ACE.Server;
using ProtectorNet.Alarm.Abstract;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.DateHelpers;
using ProtectorNet.Linking.Triggers;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Notifications;
using ProtectorNet.StatusManager.Abstract;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ProtectorNet.Controllers
{
    public partial class EventProcessor : IEventProcessor
    {
        /// <summary>
        /// The logger records events that have no handler and failures to link a camera to a
        /// notification.
        /// </summary>
        private readonly ILogger<EventProcessor> _log;
        /// <summary>
        /// Its PanelEventNotifications member builds every door, reader and panel-time notification
        /// context these handlers return.
        /// </summary>
        private readonly NotificationFactory _notificationFactory;
        /// <summary>
        /// Every door, reader, card and camera lookup goes through this manager, keyed by the
        /// session's TenantId.
        /// </summary>
        private readonly IPanelDataManager _panelDataManager;
        /// <summary>
        /// Fires door and reader linking triggers, and always before the matching notification is
        /// built.
        /// </summary>
        private readonly ILinkingManager _linkingManager;
        /// <summary>
        /// Passed to GetOrAddChild when the reader handler creates or finds the reader's status
        /// entry under the session status.
        /// </summary>
        private readonly IStatusTracker _statusTracker;
        /// <summary>
        /// Hears about card invalid denials and unknown card formats, and can consume an unknown
        /// format so that no notification follows.
        /// </summary>
        private readonly IRawCardDataSubscription _rawCardDataSubscription;
        /// <summary>
        /// Told about granted access at a door by the valid card, master card, PIN valid and first
        /// card in cases of the reader handler.
        /// </summary>
        private readonly IAlarmLinking _alarmIntegration;

        /// <summary>
        /// Stores each dependency exactly as given, with no null checks.
        /// </summary>
        public EventProcessor(ILogger<EventProcessor> log,
            NotificationFactory notificationFactory,
            IPanelDataManager panelDataManager,
            ILinkingManager linkingManager,
            IStatusTracker statusTracker,
            IRawCardDataSubscription rawCardDataSubscription,
            IAlarmLinking alarmIntegration)
        {
            _log = log;
            _notificationFactory = notificationFactory;
            _panelDataManager = panelDataManager;
            _linkingManager = linkingManager;
            _statusTracker = statusTracker;
            _rawCardDataSubscription = rawCardDataSubscription;
            _alarmIntegration = alarmIntegration;
        }

        /// <summary>
        /// Panel events go to HandlePanelEvent, door events to HandleDoorEvent, reader events to
        /// HandleReaderEvent, others to HandleUnknownEvent; each context is finished by PostNotificationProcessing.
        /// </summary>
        public async Task<List<IProcessableNotification>> ToNotification(IGen1PanelSession session, IPanelEvent panelEvent, HardwarePanel panel, Site site)
        {
            // Every branch of the switch assigns this list.
            List<CreateNotificationContext> contexts;
            switch (panelEvent.DeviceType)
            {
                case EventDeviceType.EventDevicePanel:
                    // Only this branch can give several contexts for one event, because every
                    // other branch wraps a single result.
                    contexts = await HandlePanelEvent(session, panelEvent, panel, site);
                    break;
                case EventDeviceType.EventDeviceDoor:
                    // A null result from the handler is still wrapped, so the list then holds one
                    // null entry, which is passed on below.
                    contexts = new List<CreateNotificationContext>() { await HandleDoorEvent(session, panelEvent, panel, site) };
                    break;
                case EventDeviceType.EventDeviceReader:
                case EventDeviceType.EventDeviceDoorReaderOutside:
                case EventDeviceType.EventDeviceDoorReaderInside:
                case EventDeviceType.EventDeviceElevatorReader:
                case EventDeviceType.EventDeviceStandAloneReader:
                    // A readerMod of 0 leaves EventType unshifted, so its low byte alone picks the
                    // reader case. For example, EventType 3 selects the card access denied case.
                    contexts = new List<CreateNotificationContext>() { await HandleReaderEvent(session, panelEvent, panel, site, 0) };
                    break;
                default:
                    contexts = new List<CreateNotificationContext>() { HandleUnknownEvent(session, panelEvent, panel, site) };
                    break;
            }

            // Only HandlePanelEvent can make this null. Callers must handle a null result as well
            // as an empty list.
            if (contexts == null)
                return null;

            var notifications = new List<IProcessableNotification>();
            foreach (var context in contexts)
            {
                // Contexts are processed one at a time and in list order, each awaited before the
                // next begins.
                var notification = await PostNotificationProcessing(session, panelEvent, context);
                // Null results are left out, so the returned list can be empty even though the
                // event had a handler.
                if (notification != null)
                    notifications.Add(notification);
            }
            return notifications;
        }

        public Task<CreateNotificationContext> HandleCustomPanelTimeRequestedEvent(IGen1PanelSession session, Site site, HardwarePanel doorPanel, DateTime time)
        {
            // The site's TimeZone text is matched against standard time zone names.
            var siteTimeZone = SystemTimeZoneHelper.FindTimeZoneByStandardName(site.TimeZone);
            // This is the current time in the site's zone, not the time argument. For example,
            // 15:00 UTC at a site five hours behind UTC gives 10:00 with a -05:00 offset.
            var now = TimeZoneInfo.ConvertTime(DateTimeOffset.UtcNow, siteTimeZone);
            // No raw event arrives with this request, so an event is built for the session's own
            // panel with the panel device type.
            var panelEvent = new PanelEvent(session, now, session.PanelId, EventDeviceType.EventDevicePanel, 0);
            // The notification is built synchronously and wrapped with Task.FromResult, so nothing
            // here is awaited.
            return Task.FromResult(_notificationFactory.PanelEventNotifications.CreatePanelEventReportPanelTime(panelEvent, site, doorPanel, doorPanel.Name, time));
        }

        /// <summary>
        /// A door event names the door by its id (DeviceId, as a reader event names its reader) and
        /// its EventDoor code (EventType); the door's trigger fires before its notification is built.
        /// Codes with no notification here go to HandleUnknownEvent.
        /// </summary>
        private async Task<CreateNotificationContext> HandleDoorEvent(IGen1PanelSession session, IPanelEvent panelEvent, HardwarePanel panel, Site site)
        {
            // A missing panel returns null before any lookup, so no trigger fires.
            if (panel == null) return null;
            var door = await _panelDataManager.FindDoorById(session.TenantId, (int)panelEvent.DeviceId);
            if (door == null) return null;

            var factory = _notificationFactory.PanelEventNotifications;
            // Only the low byte of EventType is read as the door code. For example, 0x0102 becomes
            // 0x02.
            switch ((EventDoor)(byte)panelEvent.EventType)
            {
                case EventDoor.EventDoorOpen:
                    await _linkingManager.TriggerDoor(session.TenantId, panelEvent, session, site, panel, door, DoorTriggers.Open);
                    return factory.CreateDoorEventDoorOpenNotification(panelEvent, site, panel, door, door.Name);
                case EventDoor.EventDoorForcedOpen:
                    await _linkingManager.TriggerDoor(session.TenantId, panelEvent, session, site, panel, door, DoorTriggers.ForcedOpen);
                    return factory.CreateDoorEventDoorForcedOpenNotification(panelEvent, site, panel, door, door.Name);
                case EventDoor.EventDoorHeldOpen:
                    await _linkingManager.TriggerDoor(session.TenantId, panelEvent, session, site, panel, door, DoorTriggers.HeldOpen);
                    return factory.CreateDoorEventDoorHeldOpenNotification(panelEvent, site, panel, door, door.Name);
                case EventDoor.EventDoorClosed:
                    await _linkingManager.TriggerDoor(session.TenantId, panelEvent, session, site, panel, door, DoorTriggers.Closed);
                    return factory.CreateDoorEventDoorClosedNotification(panelEvent, site, panel, door, door.Name);
                // Unlike the other door codes, this one fires no trigger.
                case EventDoor.EventDoorForcedOpenEnded:
                    return factory.CreateDoorEventDoorForcedOpenEndedNotification(panelEvent, site, panel, door, door.Name);
                case EventDoor.EventDoorLocked:
                    await _linkingManager.TriggerDoor(session.TenantId, panelEvent, session, site, panel, door, DoorTriggers.Locked);
                    return factory.CreateDoorEventDoorLockedNotification(panelEvent, site, panel, door, door.Name);
                case EventDoor.EventDoorUnlocked:
                    await _linkingManager.TriggerDoor(session.TenantId, panelEvent, session, site, panel, door, DoorTriggers.Unlocked);
                    return factory.CreateDoorEventDoorUnlockedNotification(panelEvent, site, panel, door, door.Name);
                default:
                    return HandleUnknownEvent(session, panelEvent, panel, site);
            }
        }

        /// <summary>
        /// Logged only at debug level, with the session's GlobalIdentifier. The null result means
        /// the event produces no notification.
        /// </summary>
        private CreateNotificationContext HandleUnknownEvent(IGen1PanelSession session, IPanelEvent panelEvent, HardwarePanel panel, Site site)
        {
            _log.LogDebug("Panel {0} sent an event with no handler: DType: {1} Type: {2} DeviceId: {3}", session.GlobalIdentifier, panelEvent.DeviceType, panelEvent.EventType, panelEvent.DeviceId);
            return null;
        }

        /// <summary>
        /// A door notification gets the door's camera, with the event's time in the camera's zone.
        /// </summary>
        private async Task SetCameraAssociationIfApplicable(IGen1PanelSession session, CreateNotificationContext notification)
        {
            // A notification with no related door id returns before any camera lookup.
            var doorId = notification.GetRelatedDoorId();
            if (doorId == null) return;

            // Returns the camera device itself, and null when the door has none.
            var cameraDevice = await _panelDataManager.HasCameraForDoor(session.TenantId, doorId.Value);
            if (cameraDevice == null) return;

            try
            {
                var tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(cameraDevice.TimeZone);
                // SpecifyKind labels the time as UTC without shifting it, which ConvertTime
                // requires because it is given TimeZoneInfo.Utc as the source zone.
                var utcTime = DateTime.SpecifyKind(notification.UtcTime, DateTimeKind.Utc);
                var cameraTime = TimeZoneInfo.ConvertTime(utcTime, TimeZoneInfo.Utc, tzInfo);
                // The text has millisecond precision and no zone offset, so the camera's local
                // zone is implied rather than stated.
                notification.AddCamera(cameraDevice, cameraTime.ToString("yyyy-MM-ddTHH:mm:ss.fff"));
            }
            catch (Exception ex)
            {
                // A failure in the zone lookup, the conversion or AddCamera is logged and not
                // rethrown, so the notification still goes out without a camera.
                _log.LogError(ex, "Failed to build camera association for panel notification");
            }
        }
    }
}
