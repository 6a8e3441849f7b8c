/*
 * Turns decoded panel events into notification builders that the caller completes and stores. Each
 * method that yields a notification calls NotificationHelpers.CreateNotification with the site's
 * CustomerId, the panel's PartitionId, two timestamps and a category code. It then chains
 * WithStateVal and the Add methods for the panel and whatever door, reader, elevator, input,
 * output, area or user the event concerns, and returns the builder. Most methods copy their state
 * code as a fixed string. A few derive it from the event's WParam or DParam by comparison, bit
 * shifting or an enum cast. The only state the class holds is the time provider, and the methods
 * are independent, so no call order is needed between them.
 */
using System;
using ProtectorNet.ByteTools;
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;

namespace ProtectorNet.Notifications;

/// <summary>
/// Builds tenant-scoped notifications from panel events. Each method fixes a category code (such as
/// "DOOR_CONTACT_STATE" or "READER_ACCESS_DENIED"), a state value with optional extra values, and
/// the panel, door, reader, elevator, input, output or user it concerns. Methods that return null
/// produce no notification, so callers must handle a null result.
/// </summary>
public class PanelEventNotificationFactory : NotificationFactoryBase
{
    /// <summary>
    /// Only the two firmware-update overloads read this provider; every other method takes both
    /// timestamps from the panel event, so a test clock has no effect on anything else in this
    /// class.
    /// </summary>
    private readonly ITimeProvider _timeProvider;

	/// <summary>
	/// The provider is the only dependency this class takes. The class declares no other field, so
	/// building one notification leaves nothing behind that could affect the next call.
	/// </summary>
	public PanelEventNotificationFactory(ITimeProvider timeProvider)
    {
        _timeProvider = timeProvider;
    }

	/// <summary>
	/// The state value is the area's name as text rather than an id. The area itself is also
	/// attached, along with the panel and the user with the card, so the area can be found both by
	/// name and by link.
	/// </summary>
	public CreateNotificationContext CreateUserAreaChangedNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, User user, Card card, Area area)
	{
		// The same event instant is stored twice: once converted to UTC, and once as the server's
		// local wall-clock time. Every event-based method below follows this pattern.
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate
			.ToLocalTime()
			.DateTime, "USER_AREA_CHANGED")
			.WithStateVal(area.Name)
			.AddPanel(panel)
			.AddArea(area)
			.AddUser(user, card);
	}
	public CreateNotificationContext CreateFailedEventNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, Exception ex = null)
	{
		var message =
			string.Format(ProtectorNet.Lang.Notifications.InvalidNotificationMessage, panel.Id, panelEvent.EventType,
			panelEvent.DeviceType, panelEvent.WParam, panelEvent.DParam);
		// Always returns null, so a failed event never yields a notification, whatever exception
		// is passed.
		return null;
	}
	/// <summary>
	/// The fire-alarm input, fire-alarm status and external-alarm methods all pass the InputStatus
	/// value straight to WithStateVal and attach only the panel. They differ only in category, so
	/// FIRE_ALARM_INPUT_STATE here and FIRE_ALARM_STATUS below are the only way to tell these two
	/// apart.
	/// </summary>
	public CreateNotificationContext CreatePanelEventFireAlarmInputChanged(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName, InputStatus inputStatus)
	{
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "FIRE_ALARM_INPUT_STATE")
		                          .WithStateVal(inputStatus)
		                          .AddPanel(panel);
	}
	/// <summary>
	/// Built exactly like the fire-alarm input method above, except for the FIRE_ALARM_STATUS
	/// category. Any consumer that groups fire events has to look for both category codes.
	/// </summary>
	public CreateNotificationContext CreatePanelEventFireAlarmStatusChanged(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName, InputStatus inputStatus)
	{
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "FIRE_ALARM_STATUS")
		                          .WithStateVal(inputStatus)
		                          .AddPanel(panel);
	}
	/// <summary>
	/// Same shape as the two fire-alarm methods, under EXTERNAL_ALARM_INPUT_STATE. The state value
	/// is the InputStatus enum value itself, not a string code chosen here.
	/// </summary>
	public CreateNotificationContext CreatePanelEventPanelExternalAlarmStatusInputChanged(IPanelEvent panelEvent,
	                                                                                      Site site,
		                                                                                  HardwarePanel panel,
		                                                                                  string panelName,
		                                                                                  InputStatus inputStatus)
	{
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "EXTERNAL_ALARM_INPUT_STATE")
		                          .WithStateVal(inputStatus)
		                          .AddPanel(panel);
	}
	/// <summary>
	/// Unlike the fire and external alarm inputs, the input configuration is attached as well as
	/// the panel. The category is the general INPUT_STATE, and the InputStatus value is the state
	/// value.
	/// </summary>
	public CreateNotificationContext CreatePanelEventAuxInputChanged(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName, PanelInputConfiguration input, string inputName, InputStatus inputStatus)
	{
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "INPUT_STATE")
		                          .WithStateVal(inputStatus)
		                          .AddPanel(panel)
		                          .AddInput(input);
	}
	/// <summary>
	/// Shares the PANEL_STATUS category with the start and firmware-update notifications. The state
	/// code TIME comes first and the reported panel time follows it as an extra value, so the
	/// stored notification carries both the event time and the time the panel reported.
	/// </summary>
	public CreateNotificationContext CreatePanelEventReportPanelTime(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName, DateTime time)
	{
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "PANEL_STATUS")
		                          .WithStateVal("TIME", time)
		                          .AddPanel(panel);
	}
	
	/// <summary>
	/// Produces PANEL_STATUS with state STARTED followed by a second value, COLD or WARM, picked
	/// from WParam in the call below.
	/// </summary>
	public CreateNotificationContext CreatePanelStartNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName)
	{
		// WParam 0 gives STARTED then COLD. Any non-zero WParam, for example 1 or 7, gives STARTED
		// then WARM, so every unknown start code is reported as warm.
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "PANEL_STATUS")
		                          .WithStateVal("STARTED", panelEvent.WParam == 0 ? "COLD" : "WARM")
		                          .AddPanel(panel);
	}
	/// <summary>
	/// With completed left at its default of false the state is FIRMWARE_UPDATE_MODE, and with true
	/// it is FIRMWARE_UPDATE_MODE_COMPLETE. Both states share PANEL_STATUS with the start and time
	/// notifications, and only the panel is attached.
	/// </summary>
	public CreateNotificationContext CreatePanelFirmwareUpdateModeNotification(Guid tenantId, Site site, HardwarePanel panel, string panelName, bool completed = false)
	{
		// Stamped with the time provider's current time, not an event time, because this overload
		// receives no panel event. Both the UTC and the local times come from the provider.
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, _timeProvider.UtcNow(), _timeProvider.Now(), "PANEL_STATUS")
			.WithStateVal(completed ? "FIRMWARE_UPDATE_MODE_COMPLETE" : "FIRMWARE_UPDATE_MODE")
			.AddPanel(panel);
	}
	/// <summary>
	/// This overload can only produce FIRMWARE_UPDATE_MODE; the completed state comes only from the
	/// overload above that takes a completed flag.
	/// </summary>
	public CreateNotificationContext CreatePanelFirmwareUpdateModeNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName)
	{
		// The panel event is accepted but its date is not used. Like the overload above, the
		// notification carries the provider's current time.
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, _timeProvider.UtcNow(), _timeProvider.Now(), "PANEL_STATUS")
			.WithStateVal("FIRMWARE_UPDATE_MODE")
			.AddPanel(panel);
	}
	/// <summary>
	/// Only WParam 1 gives CLOSED. A value of 0, 2 or any other number gives OPEN, so an unexpected
	/// cover code is reported as an open cover under PANEL_COVER.
	/// </summary>
	public CreateNotificationContext CreatePanelEventCoverEventNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, string panelName)
	{
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "PANEL_COVER")
		                          .WithStateVal(panelEvent.WParam == 1 ? "CLOSED" : "OPEN")
		                          .AddPanel(panel);
	}

	/// <summary>
	/// DOOR_AUTOOPENER is shared with the relay-off method further down, which records DEACTIVATED.
	/// The pair carry the same attachments and differ only in state value.
	/// </summary>
	public CreateNotificationContext CreateDoorEventDoorHandicapOpenRelayOnNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, DoorBase door, string doorName)
	{
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "DOOR_AUTOOPENER")
		                          .WithStateVal("ACTIVATED")
		                          .AddPanel(panel)
		                          .AddDoor(door);
	}
	/// <summary>
	/// DParam 1 gives UNLOCKED_BY_MOTION. A DParam of 0 or any other number gives plain UNLOCKED.
	/// The locked method further down uses the same DOOR_LOCK_STATE category with LOCKED.
	/// </summary>
	public CreateNotificationContext CreateDoorEventDoorUnlockedNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, DoorBase door, string doorName)
	{
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "DOOR_LOCK_STATE")
		                          .WithStateVal(panelEvent.DParam == 1 ? "UNLOCKED_BY_MOTION" : "UNLOCKED")
		                          .AddPanel(panel)
		                          .AddDoor(door);
	}

	/// <summary>
	/// One of several DOOR_CONTACT_STATE producers in this class. Across them the state values are
	/// CLOSED, OPEN, OPEN_WITH_MOTION, HELD_OPEN, FORCED_OPEN and FORCED_OPEN_ENDED, and a consumer
	/// of this category needs to handle all six.
	/// </summary>
	public CreateNotificationContext CreateDoorEventDoorClosedNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, DoorBase door, string doorName)
	{
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "DOOR_CONTACT_STATE")
		                          .WithStateVal("CLOSED")
		                          .AddPanel(panel)
		                          .AddDoor(door);
	}

	/// <summary>
	/// Counterpart of the relay-on method above, with the same category and attachments and
	/// DEACTIVATED as the state.
	/// </summary>
	public CreateNotificationContext CreateDoorEventDoorHandicapOpenRelayOffNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, DoorBase door, string doorName)
	{
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "DOOR_AUTOOPENER")
		                          .WithStateVal("DEACTIVATED")
		                          .AddPanel(panel)
		                          .AddDoor(door);
	}

	/// <summary>
	/// The door and elevator overloads of each reader event share a category and state code. Only
	/// the attached target differs.
	/// </summary>
	public CreateNotificationContext CreateReaderEventUserTriggeredAction(IPanelEvent panelEvent, Site site, HardwarePanel panel, User user, Card card, Reader reader, DoorBase door, string readerName, string userName, int siteCode, int cardNumber)
	{
		// Only the state code USER_TRIGGERED_ACTION is recorded. No action code is passed, unlike
		// the ACTION_EXECUTED methods further down, which add the PanelActionCode as a second
		// value.
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "READER_ACTION")
		                          .WithStateVal("USER_TRIGGERED_ACTION")
		                          .AddPanel(panel)
		                          .AddReader(reader)
		                          .AddDoor(door)
		                          .AddUser(user, card);

	}
	
	/// <summary>
	/// Elevator overload with the same category, state and user as the door overload; AddElevator
	/// takes the place of AddDoor.
	/// </summary>
	public CreateNotificationContext CreateReaderEventUserTriggeredAction(IPanelEvent panelEvent, Site site, HardwarePanel panel, User user, Card card, Reader reader, Elevator elevator, string readerName, string userName, int siteCode, int cardNumber)
	{
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "READER_ACTION")
		                          .WithStateVal("USER_TRIGGERED_ACTION")
		                          .AddPanel(panel)
		                          .AddReader(reader)
		                          .AddElevator(elevator)
		                          .AddUser(user, card);

	}

	/// <summary>
	/// Records LOCKED under DOOR_LOCK_STATE. Unlike the unlock method, this one does not look at
	/// DParam, so there is no motion variant of the locked state.
	/// </summary>
	public CreateNotificationContext CreateDoorEventDoorLockedNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, DoorBase door, string doorName)
	{
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "DOOR_LOCK_STATE")
		                          .WithStateVal("LOCKED")
		                          .AddPanel(panel)
		                          .AddDoor(door);
	}

	/// <summary>
	/// USER_ACTION_DENIED shares the READER_ACTION category with USER_TRIGGERED_ACTION and
	/// ACTION_EXECUTED, so a READER_ACTION notification is classified only by its state code.
	/// </summary>
	public CreateNotificationContext CreateReaderEventUserActionDenied(IPanelEvent panelEvent, Site site, HardwarePanel panel, User user, Card card, Reader reader, DoorBase door, string readerName, string userName, int siteCode, int cardNumber)
	{
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "READER_ACTION")
		                          .WithStateVal("USER_ACTION_DENIED")
		                          .AddPanel(panel)
		                          .AddDoor(door)
		                          .AddReader(reader)
		                          .AddUser(user, card);
	}
	
	/// <summary>
	/// Elevator overload of the denied action, with the same category, state and user attachment.
	/// </summary>
	public CreateNotificationContext CreateReaderEventUserActionDenied(IPanelEvent panelEvent, Site site, HardwarePanel panel, User user, Card card, Reader reader, Elevator elevator, string readerName, string userName, int siteCode, int cardNumber)
	{
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "READER_ACTION")
		                          .WithStateVal("USER_ACTION_DENIED")
		                          .AddPanel(panel)
		                          .AddElevator(elevator)
		                          .AddReader(reader)
		                          .AddUser(user, card);
	}

	/// <summary>
	/// HELD_OPEN is recorded with no extra value, and the door and panel are attached as for the
	/// other contact states.
	/// </summary>
	public CreateNotificationContext CreateDoorEventDoorHeldOpenNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, DoorBase door, string doorName)
	{
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "DOOR_CONTACT_STATE")
		                          .WithStateVal("HELD_OPEN")
		                          .AddPanel(panel)
		                          .AddDoor(door);
	}

	/// <summary>
	/// noMotion defaults to false. With DParam 1 and noMotion false the state is OPEN_WITH_MOTION;
	/// DParam 1 with noMotion true, or DParam 0 either way, gives OPEN. The flag lets a caller
	/// force the plain state whatever DParam holds.
	/// </summary>
	public CreateNotificationContext CreateDoorEventDoorOpenNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, DoorBase door, string doorName, bool noMotion = false)
	{
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "DOOR_CONTACT_STATE")
		                          .WithStateVal(panelEvent.DParam == 1 && !noMotion ? "OPEN_WITH_MOTION" : "OPEN")
		                          .AddPanel(panel)
		                          .AddDoor(door);
	}

	/// <summary>
	/// Always records OPEN_WITH_MOTION whatever DParam holds, unlike the method above, which
	/// derives that state from DParam and the noMotion flag.
	/// </summary>
	public CreateNotificationContext CreateDoorEventDoorOpenWithMotionNotification(IPanelEvent panelEvent,
		                                                                           Site site,
		                                                                           HardwarePanel panel,
		                                                                           DoorBase door,
		                                                                           string doorName)
	{
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "DOOR_CONTACT_STATE")
		                          .WithStateVal("OPEN_WITH_MOTION")
		                          .AddPanel(panel)
		                          .AddDoor(door);
	}
	/// <summary>
	/// FORCED_OPEN carries no extra value. Its end is reported separately by the FORCED_OPEN_ENDED
	/// method below under the same category.
	/// </summary>
	public CreateNotificationContext CreateDoorEventDoorForcedOpenNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, DoorBase door, string doorName)
	{
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "DOOR_CONTACT_STATE")
		                          .WithStateVal("FORCED_OPEN")
		                          .AddPanel(panel)
		                          .AddDoor(door);
	}

	public CreateNotificationContext CreateDoorEventDoorForcedOpenEndedNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, DoorBase door, string doorName)
	{
		// The raw DParam follows FORCED_OPEN_ENDED as an extra value. It is passed through without
		// any decoding here, so its meaning is left to whoever reads the stored values.
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "DOOR_CONTACT_STATE")
		                          .WithStateVal("FORCED_OPEN_ENDED", panelEvent.DParam)
		                          .AddPanel(panel)
		                          .AddDoor(door);
	}

	/// <summary>
	/// The exit button's InputStatus becomes the state value under DOOR_EXITBUTTON. The door is
	/// attached, not an input configuration.
	/// </summary>
	public CreateNotificationContext CreateDoorEventDoorExitButtonNotification(IPanelEvent panelEvent, 
	                                                                           Site site, 
	                                                                           HardwarePanel panel, 
	                                                                           DoorBase door, 
	                                                                           string doorName, 
	                                                                           InputStatus inputStatus)
	{
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "DOOR_EXITBUTTON")
		                          .WithStateVal(inputStatus)
		                          .AddPanel(panel)
		                          .AddDoor(door);
	}

	/// <summary>
	/// Records ACTION_EXECUTED followed by the panel action code, with the door attached. The
	/// CreateReaderActionNotification overloads build the same category, state and attachments,
	/// only calling the Add methods in another order.
	/// </summary>
	public CreateNotificationContext CreateReaderUserActionNotification(IPanelEvent panelEvent, 
	                                                                     Site site, 
	                                                                     HardwarePanel panel, 
	                                                                     Reader reader, 
	                                                                     DoorBase door, 
	                                                                     string readerName,
	                                                                     PanelActionCode actionCode)
	{
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "READER_ACTION")
		                          .WithStateVal("ACTION_EXECUTED", actionCode)
		                          .AddPanel(panel)
		                          .AddDoor(door)
		                          .AddReader(reader);
	}
	
	/// <summary>
	/// Elevator variant of the same ACTION_EXECUTED notification, with the action code as the
	/// second value.
	/// </summary>
	public CreateNotificationContext CreateReaderUserActionNotification(IPanelEvent panelEvent, 
	                                                                     Site site, 
	                                                                     HardwarePanel panel, 
	                                                                     Reader reader, 
	                                                                     Elevator elevator, 
	                                                                     string readerName,
	                                                                     PanelActionCode actionCode)
	{
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "READER_ACTION")
		                          .WithStateVal("ACTION_EXECUTED", actionCode)
		                          .AddPanel(panel)
		                          .AddElevator(elevator)
		                          .AddReader(reader);
	}


	/// <summary>
	/// Gives the same result as the door overload of CreateReaderUserActionNotification. Only the
	/// order of the Add calls differs: the door is attached before the panel here.
	/// </summary>
	public CreateNotificationContext CreateReaderActionNotification(IPanelEvent panelEvent, 
	                                                                Site site, 
	                                                                HardwarePanel panel,
	                                                                Reader reader,
	                                                                DoorBase door,
	                                                                string readerName,
	                                                                PanelActionCode actionCode)
	{
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "READER_ACTION")
		                          .WithStateVal("ACTION_EXECUTED", actionCode)
		                          .AddDoor(door)
		                          .AddPanel(panel)
		                          .AddReader(reader);
	}

	public CreateNotificationContext CreateReaderTamperStatusNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, Reader reader)
	{
		// The tamper state sits above the low byte of WParam, so the shift drops bits 0-7 before
		// the cast to the enum.
		var readerTamper = (ReaderTamper)(panelEvent.WParam >> 8);
		// ReaderTamper.Normal maps to TAMPER_NORMAL, and every other value, named or not, maps to
		// TAMPER_TAMPERED. For example, WParam 0x0305 shifts to 3 and the low 0x05 plays no part
		// in the choice.
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId
		                                              , panelEvent.EventDate.ToUniversalTime().UtcDateTime
		                                              , panelEvent.EventDate.ToLocalTime().DateTime, "READER_STATUS")
		                          .WithStateVal(readerTamper == ReaderTamper.Normal ? "TAMPER_NORMAL" : "TAMPER_TAMPERED")
		                          .AddPanel(panel)
		                          .AddReader(reader);
	}
	/// <summary>
	/// READER_STATUS is shared by the tamper, connection and data decoders and by the
	/// keypad-blocked and PIN-expected methods, so the state value alone tells those events apart.
	/// </summary>
	public CreateNotificationContext CreateReaderConnectionStatusNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, Reader reader)
	{
		// Same layout as the tamper event. The state is WParam shifted right by 8. Unlike the
		// data-status event, it is not cut to a byte, so any bits above 15 take part in the enum
		// match.
		var connectionStatus = (ReaderConnection)(panelEvent.WParam >> 8);

		// The context is built first without a state value so that the switch below can add one
		// for the recognised states.
		var notification = NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId
		                                              , panelEvent.EventDate.ToUniversalTime().UtcDateTime
		                                              , panelEvent.EventDate.ToLocalTime().DateTime, "READER_STATUS")
		                          .AddPanel(panel)
		                          .AddReader(reader);

		// Only the four listed states set a state value. Any other number leaves the notification
		// with its category but no state value.
		switch (connectionStatus)
		{
			case  ReaderConnection.Offline:
				notification.WithStateVal("OFFLINE");
				break;
			case  ReaderConnection.Online:
				notification.WithStateVal("ONLINE");
				break;
			case  ReaderConnection.Secure:
				notification.WithStateVal("SECURE");
				break;
			case  ReaderConnection.SecureFail:
				notification.WithStateVal("SECURE_FAIL");
				break;
		}

		return notification;
	}
	/// <summary>
	/// Bits 8-15 of WParam select the data status. For example, WParam 0x102FF shifts to 0x102, the
	/// byte cast leaves 0x02, and only that value reaches the switch.
	/// </summary>
	public CreateNotificationContext CreateReaderDataStatusNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, Reader reader)
	{
		// The cast to byte keeps only bits 8-15 of WParam, so higher bits cannot change the
		// result.
		var connectionStatus = (ReaderData)(byte)(panelEvent.WParam >> 8);
		var notification = NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId
		                                              , panelEvent.EventDate.ToUniversalTime().UtcDateTime
		                                              , panelEvent.EventDate.ToLocalTime().DateTime, "READER_STATUS")
		                          .AddPanel(panel)
		                          .AddReader(reader);

		// Only the two listed states set a state value. Any other value returns the notification
		// without one.
		switch (connectionStatus)
		{
			case  ReaderData.NotEncrypted:
				notification.WithStateVal("NOT_ENCRYPTED");
				break;
			case  ReaderData.NotEncryptedKeypad:
				notification.WithStateVal("NOT_ENCRYPTED_KEYPAD");
				break;
		}

		return notification;
	}
	/// <summary>
	/// Elevator counterpart of CreateReaderActionNotification. The elevator is attached before the
	/// panel and reader, and the state and action code match the door overload.
	/// </summary>
	public CreateNotificationContext CreateReaderActionNotification(IPanelEvent panelEvent, 
	                                                                Site site, 
	                                                                HardwarePanel panel, 
	                                                                Reader reader, 
	                                                                Elevator elevator, 
	                                                                string readerName, 
	                                                                PanelActionCode actionCode)
	{
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "READER_ACTION")
		                          .WithStateVal("ACTION_EXECUTED", actionCode)
		                          .AddElevator(elevator)
		                          .AddPanel(panel)
		                          .AddReader(reader);
	}

	/// <summary>
	/// Records the motion input's InputStatus under DOOR_MOTION. This is separate from the
	/// OPEN_WITH_MOTION state, which the contact methods derive from DParam.
	/// </summary>
	public CreateNotificationContext CreateDoorEventDoorMotionNotification(IPanelEvent panelEvent,
	                                                                       Site site,
	                                                                       HardwarePanel panel, 
	                                                                       DoorBase door,
	                                                                       string doorName,
	                                                                       InputStatus inputStatus)
	{
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "DOOR_MOTION")
		                          .WithStateVal(inputStatus)
		                          .AddPanel(panel)
		                          .AddDoor(door);
	}

	/// <summary>
	/// Records RESUMED under DOOR_OVERRIDE_STATE with no mode or minutes. The MANUAL and AUTO
	/// methods below add a mode and a minutes value after their state code.
	/// </summary>
	public CreateNotificationContext CreateDoorEventDoorTzModeOverrideDisabledNotification(IPanelEvent panelEvent,
	                                                                                       Site site,
	                                                                                       HardwarePanel panel,
	                                                                                       DoorBase door,
	                                                                                       string doorName)
	{
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "DOOR_OVERRIDE_STATE")
		                          .WithStateVal("RESUMED")
		                          .AddPanel(panel)
		                          .AddDoor(door);
	}
	/// <summary>
	/// Unlike the other MANUAL override method, this one unpacks DParam into a mode and a minutes
	/// count and records the real minutes; the other always records 0 minutes.
	/// </summary>
	public CreateNotificationContext DoorTzModeOverrideEnabled2(IPanelEvent panelEvent, 
	                                                            Site site, 
	                                                            HardwarePanel panel, 
	                                                            DoorBase door,
	                                                            string doorName)
	{
		// DParam is split at bit 16 into the day time-zone mode and the minutes, and both are
		// recorded as state values.
		var minutes = panelEvent.DParam.ExtractShiftedValues<int, DoorTimeZoneMode>(16, out var dayTimeZone);
		var content = string.Format(Lang.Notifications.DoorTzModeOverrideEnabled, doorName, Lang.DoorTZmodes.Manual, dayTimeZone, minutes);
		// The order of values is MANUAL, then the day time-zone mode from the out parameter, then
		// the minutes returned by ExtractShiftedValues.
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "DOOR_OVERRIDE_STATE")
		                          .WithStateVal("MANUAL", dayTimeZone, minutes)
		                          .AddPanel(panel)
		                          .AddDoor(door);
	}
	public CreateNotificationContext CreateDoorEventDoorTzModeOverrideEnabledAutoResumeNotification(IPanelEvent panelEvent, 
	                                                                                                Site site, 
	                                                                                                HardwarePanel panel,
	                                                                                                DoorBase door, 
	                                                                                                string doorName)
	{
		// The whole DParam is cast to the mode with no shift or mask, so any set bit beyond the
		// mode's range becomes part of the enum value, which may then match no named member.
		var tzMode = (DoorTimeZoneMode)panelEvent.DParam;
		// AUTO is recorded with the mode and a fixed 0 for minutes. This keeps the same
		// three-value layout as the MANUAL states.
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "DOOR_OVERRIDE_STATE")
		                          .WithStateVal("AUTO", tzMode, 0)
		                          .AddPanel(panel)
		                          .AddDoor(door);
	}
	/// <summary>
	/// Produces the same three-value MANUAL layout as DoorTzModeOverrideEnabled2, but with 0
	/// minutes and the mode taken from the whole DParam instead of from its split halves.
	/// </summary>
	public CreateNotificationContext CreateDoorEventDoorTzModeOverrideEnabledNotification(IPanelEvent panelEvent, 
	                                                                                      Site site, 
	                                                                                      HardwarePanel panel, 
	                                                                                      DoorBase door, 
	                                                                                      string doorName)
	{
		var tzMode = (DoorTimeZoneMode)panelEvent.DParam;
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "DOOR_OVERRIDE_STATE")
		                          .WithStateVal("MANUAL", tzMode, 0)
		                          .AddPanel(panel)
		                          .AddDoor(door);
	}

	/// <summary>
	/// Reports the contact input's InputStatus under DOOR_CONTACT_INPUT_STATE. This is a separate
	/// category from the DOOR_CONTACT_STATE codes that the contact methods above set.
	/// </summary>
	public CreateNotificationContext CreateDoorEventDoorDoorContactNotification(IPanelEvent panelEvent,
	                                                                            Site site,
	                                                                            HardwarePanel panel,
	                                                                            DoorBase door,
	                                                                            string doorName,
	                                                                            InputStatus inputStatus)
	{
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "DOOR_CONTACT_INPUT_STATE")
		                          .WithStateVal(inputStatus)
		                          .AddPanel(panel)
		                          .AddDoor(door);
	}

	/// <summary>
	/// The enter-side auto-opener button's InputStatus goes under AUTOOPENER_ENTER_INPUT_STATE; the
	/// exit-side method below differs only in category.
	/// </summary>
	public CreateNotificationContext CreateDoorAutoDoorOpenToEnterButtonNotification(IPanelEvent panelEvent,
	                                                                                 Site site,
	                                                                                 HardwarePanel panel,
	                                                                                 DoorBase door,
	                                                                                 string doorName,
	                                                                                 InputStatus inputStatus)
	{
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "AUTOOPENER_ENTER_INPUT_STATE")
		                          .WithStateVal(inputStatus)
		                          .AddPanel(panel)
		                          .AddDoor(door);
	}

	/// <summary>
	/// Exit-side twin of the method above, under AUTOOPENER_EXIT_INPUT_STATE, with the same door
	/// and panel attachments.
	/// </summary>
	public CreateNotificationContext CreateDoorAutoDoorOpenToExitButtonNotification(IPanelEvent panelEvent,
	                                                                                Site site,
	                                                                                HardwarePanel panel,
	                                                                                DoorBase door,
	                                                                                string doorName,
	                                                                                InputStatus inputStatus)
	{
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "AUTOOPENER_EXIT_INPUT_STATE")
		                          .WithStateVal(inputStatus)
		                          .AddPanel(panel)
		                          .AddDoor(door);
	}


	/// <summary>
	/// Only newLevel becomes the state value, so the notification shows the level the door moved
	/// to, not the one it left.
	/// </summary>
	public CreateNotificationContext CreateDoorSecurityLevelChangedNotification(IPanelEvent panelEvent,
	                                                                            Site site,
	                                                                            HardwarePanel panel,
	                                                                            DoorBase door,
	                                                                            string doorName,
	                                                                            string oldLevel,
	                                                                            string newLevel)
	{
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "DOOR_SECURITY_LEVEL")
		                          .WithStateVal(newLevel)
		                          .AddPanel(panel)
		                          .AddDoor(door);
	}

	/// <summary>
	/// Same category and state layout as the change method above, so a revert and a change to the
	/// same level produce the same category and state value.
	/// </summary>
	public CreateNotificationContext CreateDoorSecurityLevelRevertedNotification(IPanelEvent panelEvent,
	                                                                             Site site,
	                                                                             HardwarePanel panel,
	                                                                             DoorBase door,
	                                                                             string doorName,
	                                                                             string newLevel)
	{
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "DOOR_SECURITY_LEVEL")
		                          .WithStateVal(newLevel)
		                          .AddPanel(panel)
		                          .AddDoor(door);
	}

	/// <summary>
	/// Records UNKNOWN_CARD_FORMAT with no bit count. The CreateReaderUnknownCardFormat overloads
	/// further down add the number of bits as an extra value under the same category and state.
	/// </summary>
	public CreateNotificationContext CreateReaderEventReaderUnknownCardFormat(IPanelEvent panelEvent, 
	                                                                          Site site, 
	                                                                          HardwarePanel panel, 
	                                                                          Reader reader, 
	                                                                          DoorBase door,
	                                                                          string readerName)
	{
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "READER_CREDENTIAL_ERROR")
		                          .WithStateVal("UNKNOWN_CARD_FORMAT")
		                          .AddPanel(panel)
		                          .AddDoor(door)
		                          .AddReader(reader);
	}
	
	/// <summary>
	/// Elevator overload with the same READER_CREDENTIAL_ERROR category and state.
	/// </summary>
	public CreateNotificationContext CreateReaderEventReaderUnknownCardFormat(IPanelEvent panelEvent, 
	                                                                          Site site, 
	                                                                          HardwarePanel panel, 
	                                                                          Reader reader, 
	                                                                          Elevator elevator,
	                                                                          string readerName)
	{
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "READER_CREDENTIAL_ERROR")
		                          .WithStateVal("UNKNOWN_CARD_FORMAT")
		                          .AddPanel(panel)
		                          .AddElevator(elevator)
		                          .AddReader(reader);
	}

	/// <summary>
	/// Records WRONG_TZ under READER_ACCESS_DENIED. The parameters take the card before the user,
	/// while AddUser still receives the user first and the card second.
	/// </summary>
	public CreateNotificationContext CreateReaderEventReaderWrongTimeZoneNotification(IPanelEvent panelEvent, 
	                                                                                  Site site, 
	                                                                                  HardwarePanel panel, 
	                                                                                  Reader reader, 
	                                                                                  DoorBase door, 
	                                                                                  Card card, User user,
	                                                                                  string readerName, 
	                                                                                  string userName, 
	                                                                                  int siteCode, 
	                                                                                  int cardNumber)
	{
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "READER_ACCESS_DENIED")
		                          .WithStateVal("WRONG_TZ")
		                          .AddPanel(panel)
		                          .AddReader(reader)
		                          .AddDoor(door)
		                          .AddUser(user, card);
	}
	
	/// <summary>
	/// Elevator overload of WRONG_TZ, with the same card-then-user parameter order as the door
	/// overload.
	/// </summary>
	public CreateNotificationContext CreateReaderEventReaderWrongTimeZoneNotification(IPanelEvent panelEvent, 
	                                                                                  Site site, 
	                                                                                  HardwarePanel panel, 
	                                                                                  Reader reader,
	                                                                                  Elevator elevator,
	                                                                                  Card card, User user,
	                                                                                  string readerName, 
	                                                                                  string userName, 
	                                                                                  int siteCode, 
	                                                                                  int cardNumber)
	{
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "READER_ACCESS_DENIED")
		                          .WithStateVal("WRONG_TZ")
		                          .AddPanel(panel)
		                          .AddReader(reader)
		                          .AddElevator(elevator)
		                          .AddUser(user, card);
	}

	/// <summary>
	/// Records NO_PRIVILEGE. This overload takes the user before the card, unlike the
	/// wrong-time-zone methods, so callers passing arguments by position must follow each
	/// signature.
	/// </summary>
	public CreateNotificationContext CreateReaderEventReaderNoPrivilegeNotification(IPanelEvent panelEvent, 
	                                                                                Site site, 
	                                                                                HardwarePanel panel, 
	                                                                                Reader reader, 
	                                                                                DoorBase door,
	                                                                                User user, Card card, 
	                                                                                string readerName, 
	                                                                                string userName, 
	                                                                                int siteCode, 
	                                                                                int cardNumber)
	{
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "READER_ACCESS_DENIED")
		                          .WithStateVal("NO_PRIVILEGE")
		                          .AddPanel(panel)
		                          .AddReader(reader)
		                          .AddDoor(door)
		                          .AddUser(user, card);
	}
	
	/// <summary>
	/// Elevator overload of NO_PRIVILEGE, keeping the user-then-card parameter order.
	/// </summary>
	public CreateNotificationContext CreateReaderEventReaderNoPrivilegeNotification(IPanelEvent panelEvent, 
	                                                                                Site site, 
	                                                                                HardwarePanel panel, 
	                                                                                Reader reader, 
	                                                                                Elevator elevator,
	                                                                                User user, Card card, 
	                                                                                string readerName, 
	                                                                                string userName, 
	                                                                                int siteCode, 
	                                                                                int cardNumber)
	{
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "READER_ACCESS_DENIED")
		                          .WithStateVal("NO_PRIVILEGE")
		                          .AddPanel(panel)
		                          .AddReader(reader)
		                          .AddElevator(elevator)
		                          .AddUser(user, card);
	}

	
	/// <summary>
	/// Records BATTERY_INFO under PANEL_DEBUG, followed by batteryManagerLevel, totaldiff and vDiff
	/// in parameter order.
	/// </summary>
	public CreateNotificationContext CreateEventDebugPanelBatteryInfo(IPanelEvent panelEvent,
	                                                                  Site site,
	                                                                  HardwarePanel panel,
	                                                                  string panelName,
	                                                                  ushort batteryManagerLevel,
	                                                                  uint totaldiff,
	                                                                  uint vDiff)
	{
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "PANEL_DEBUG")
		                          .WithStateVal("BATTERY_INFO", batteryManagerLevel, totaldiff, vDiff)
		                          .AddPanel(panel);
	}

	/// <summary>
	/// FIRST_CARD_IN_ACTIVATED is filed under READER_ACCESS_GRANTED, together with ACCESS_GRANTED,
	/// MASTER and PIN_VALID, so grant notifications are told apart by state code.
	/// </summary>
	public CreateNotificationContext CreateReaderEventFirstFirstCardInPrivilegeNotification(IPanelEvent panelEvent, 
	                                                                                        Site site, 
	                                                                                        HardwarePanel panel, 
	                                                                                        User user, 
	                                                                                        Card card, 
	                                                                                        Reader reader, 
	                                                                                        DoorBase door,
	                                                                                        string readerName, 
	                                                                                        string userName, 
	                                                                                        int siteCode, 
	                                                                                        int cardNumber)
	{
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "READER_ACCESS_GRANTED")
		                          .WithStateVal("FIRST_CARD_IN_ACTIVATED")
		                          .AddPanel(panel)
		                          .AddDoor(door)
		                          .AddReader(reader)
		                          .AddUser(user, card);
	}
	/// <summary>
	/// Elevator overload with the same grant state and user attachment.
	/// </summary>
	public CreateNotificationContext CreateReaderEventFirstFirstCardInPrivilegeNotification(IPanelEvent panelEvent, 
	                                                                                        Site site, 
	                                                                                        HardwarePanel panel, 
	                                                                                        User user, 
	                                                                                        Card card, 
	                                                                                        Reader reader, 
	                                                                                        Elevator elevator,
	                                                                                        string readerName, 
	                                                                                        string userName, 
	                                                                                        int siteCode, 
	                                                                                        int cardNumber)
	{
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "READER_ACCESS_GRANTED")
		                          .WithStateVal("FIRST_CARD_IN_ACTIVATED")
		                          .AddPanel(panel)
		                          .AddElevator(elevator)
		                          .AddReader(reader)
		                          .AddUser(user, card);
	}

	/// <summary>
	/// The trailing uint parameter takes no part in the notification.
	/// </summary>
	public CreateNotificationContext CreateReaderEventTripleSwipeActionActivated(IPanelEvent panelEvent, Site site, HardwarePanel panel, Reader reader, DoorBase door, string readerName, PanelActionCode actionCode, uint wtf)
	{
		// Records TRIPLE_SWIPE_ACTIVATED followed by the panel action code under
		// READER_TRIPLE_SWIPE, with the door attached.
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "READER_TRIPLE_SWIPE")
		                          .WithStateVal("TRIPLE_SWIPE_ACTIVATED", actionCode)
		                          .AddPanel(panel)
		                          .AddDoor(door)
		                          .AddReader(reader);
	}
	/// <summary>
	/// Elevator overload of the PanelActionCode triple swipe.
	/// </summary>
	public CreateNotificationContext CreateReaderEventTripleSwipeActionActivated(IPanelEvent panelEvent, Site site, HardwarePanel panel, Reader reader, Elevator elevator, string readerName, PanelActionCode actionCode, uint wtf)
	{
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "READER_TRIPLE_SWIPE")
		                          .WithStateVal("TRIPLE_SWIPE_ACTIVATED", actionCode)
		                          .AddPanel(panel)
		                          .AddElevator(elevator)
		                          .AddReader(reader);
	}
	/// <summary>
	/// Same category and state as the PanelActionCode overload. The recorded action value here is a
	/// reader special action code instead.
	/// </summary>
	public CreateNotificationContext CreateReaderEventTripleSwipeActionActivated(IPanelEvent panelEvent, Site site, HardwarePanel panel, Reader reader, DoorBase door, string readerName, ReaderSpecialActionCode actionCode, uint wtf)
	{
		// The special action code takes the place of the panel action code, so the enum type of
		// the extra value depends on which overload built the notification.
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "READER_TRIPLE_SWIPE")
		                          .WithStateVal("TRIPLE_SWIPE_ACTIVATED", actionCode)
		                          .AddPanel(panel)
		                          .AddDoor(door)
		                          .AddReader(reader);
	}
	/// <summary>
	/// Elevator overload that carries the reader special action code.
	/// </summary>
	public CreateNotificationContext CreateReaderEventTripleSwipeActionActivated(IPanelEvent panelEvent, Site site, HardwarePanel panel, Reader reader, Elevator elevator, string readerName, ReaderSpecialActionCode actionCode, uint wtf)
	{
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "READER_TRIPLE_SWIPE")
		                          .WithStateVal("TRIPLE_SWIPE_ACTIVATED", actionCode)
		                          .AddPanel(panel)
		                          .AddElevator(elevator)
		                          .AddReader(reader);
	}

	/// <summary>
	/// Records that a user caused a triple swipe. The action overloads above record the action code
	/// but no user.
	/// </summary>
	public CreateNotificationContext CreateReaderEventTripleSwipeActivated(IPanelEvent panelEvent, Site site, HardwarePanel panel, User user, Card card, Reader reader, DoorBase door, string readerName, string userName, int siteCode, uint cardNumber)
	{
		// TRIPLE_SWIPE_ACTIVATED_BY_USER shares READER_TRIPLE_SWIPE with the action variants but
		// records no action code. cardNumber is uint here, as in the wrong-security-level, invalid
		// and valid card methods.
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "READER_TRIPLE_SWIPE")
		                          .WithStateVal("TRIPLE_SWIPE_ACTIVATED_BY_USER")
		                          .AddPanel(panel)
		                          .AddDoor(door)
		                          .AddReader(reader)
		                          .AddUser(user, card);
	}
	/// <summary>
	/// Elevator overload of the user triple swipe.
	/// </summary>
	public CreateNotificationContext CreateReaderEventTripleSwipeActivated(IPanelEvent panelEvent, Site site, HardwarePanel panel, User user, Card card, Reader reader, Elevator elevator, string readerName, string userName, int siteCode, uint cardNumber)
	{
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "READER_TRIPLE_SWIPE")
		                          .WithStateVal("TRIPLE_SWIPE_ACTIVATED_BY_USER")
		                          .AddPanel(panel)
		                          .AddElevator(elevator)
		                          .AddReader(reader)
		                          .AddUser(user, card);
	}

	/// <summary>
	/// Records WRONG_SECURITY_LEVEL under READER_ACCESS_DENIED with no extra values; the user and
	/// card are attached.
	/// </summary>
	public CreateNotificationContext CreateReaderEventReaderCardWrongSecurityLevelNotification(IPanelEvent panelEvent, 
	                                                                                           Site site, 
	                                                                                           HardwarePanel panel, 
	                                                                                           User user, 
	                                                                                           Card card, 
	                                                                                           Reader reader, 
	                                                                                           DoorBase door,
	                                                                                           string readerName, 
	                                                                                           string userName, 
	                                                                                           int siteCode, 
	                                                                                           uint cardNumber)
	{
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "READER_ACCESS_DENIED")
		                          .WithStateVal("WRONG_SECURITY_LEVEL")
		                          .AddPanel(panel)
		                          .AddReader(reader)
		                          .AddDoor(door)
		                          .AddUser(user, card);
	}
	
	/// <summary>
	/// Elevator overload of the wrong-security-level denial.
	/// </summary>
	public CreateNotificationContext CreateReaderEventReaderCardWrongSecurityLevelNotification(IPanelEvent panelEvent, 
	                                                                                           Site site, 
	                                                                                           HardwarePanel panel, 
	                                                                                           User user, 
	                                                                                           Card card, 
	                                                                                           Reader reader, 
	                                                                                           Elevator elevator,
	                                                                                           string readerName, 
	                                                                                           string userName, 
	                                                                                           int siteCode, 
	                                                                                           uint cardNumber)
	{
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "READER_ACCESS_DENIED")
		                          .WithStateVal("WRONG_SECURITY_LEVEL")
		                          .AddPanel(panel)
		                          .AddReader(reader)
		                          .AddElevator(elevator)
		                          .AddUser(user, card);
	}

	/// <summary>
	/// siteCode is an int and cardNumber a uint, and they follow CARD_INVALID in that order.
	/// </summary>
	public CreateNotificationContext CreateReaderEventReaderCardInvalidNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, User user, Card card, Reader reader, DoorBase door, string readerName, string userName, int siteCode, uint cardNumber)
	{
		// The site code and card number are recorded as state values, so an invalid card can be
		// identified even when no user or card matched.
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "READER_ACCESS_DENIED")
		                          .WithStateVal("CARD_INVALID", siteCode, cardNumber)
		                          .AddPanel(panel)
		                          .AddReader(reader)
		                          .AddDoor(door)
		                          .AddUser(user, card);
	}
	/// <summary>
	/// The elevator overload records the same CARD_INVALID values, so a rejected card at an
	/// elevator reader carries the same site code and card number.
	/// </summary>
	public CreateNotificationContext CreateReaderEventReaderCardInvalidNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, User user, Card card, Reader reader, Elevator elevator, string readerName, string userName, int siteCode, uint cardNumber)
	{
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "READER_ACCESS_DENIED")
		                          .WithStateVal("CARD_INVALID", siteCode, cardNumber)
		                          .AddPanel(panel)
		                          .AddReader(reader)
		                          .AddElevator(elevator)
		                          .AddUser(user, card);
	}

	/// <summary>
	/// ACCESS_GRANTED carries no extra values. Unlike CARD_INVALID, the credential appears only
	/// through the attached user and card.
	/// </summary>
	public CreateNotificationContext CreateReaderEventReaderCardValidNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, Reader reader, DoorBase door, User user, Card card, string readerName, string userName, int siteCode, uint cardNumber)
	{
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "READER_ACCESS_GRANTED")
		                          .WithStateVal("ACCESS_GRANTED")
		                          .AddPanel(panel)
		                          .AddDoor(door)
		                          .AddReader(reader)
		                          .AddUser(user, card);
	}
	/// <summary>
	/// Elevator overload of ACCESS_GRANTED.
	/// </summary>
	public CreateNotificationContext CreateReaderEventReaderCardValidNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, Reader reader, Elevator elevator, User user, Card card, string readerName, string userName, int siteCode, uint cardNumber)
	{
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "READER_ACCESS_GRANTED")
		                          .WithStateVal("ACCESS_GRANTED")
		                          .AddPanel(panel)
		                          .AddElevator(elevator)
		                          .AddReader(reader)
		                          .AddUser(user, card);
	}

	/// <summary>
	/// KEYPAD_BLOCKED goes under READER_STATUS, not READER_ACCESS_DENIED, and carries no extra
	/// value.
	/// </summary>
	public CreateNotificationContext CreateReaderEventReaderKeypadBlockedTemperatelyNotification(IPanelEvent panelEvent, 
	                                                                                              Site site, 
	                                                                                              HardwarePanel panel, 
	                                                                                              Reader reader, 
	                                                                                              DoorBase door,
	                                                                                              string readerName)
	{
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "READER_STATUS")
		                          .WithStateVal("KEYPAD_BLOCKED")
		                          .AddPanel(panel)
		                          .AddDoor(door)
		                          .AddReader(reader);
	}
	
	/// <summary>
	/// Elevator overload of KEYPAD_BLOCKED.
	/// </summary>
	public CreateNotificationContext CreateReaderEventReaderKeypadBlockedTemperatelyNotification(IPanelEvent panelEvent, 
	                                                                                              Site site, 
	                                                                                              HardwarePanel panel, 
	                                                                                              Reader reader, 
	                                                                                              Elevator elevator,
	                                                                                              string readerName)
	{
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "READER_STATUS")
		                          .WithStateVal("KEYPAD_BLOCKED")
		                          .AddPanel(panel)
		                          .AddElevator(elevator)
		                          .AddReader(reader);
	}
	
	/// <summary>
	/// The door overload records INCORRECT_PIN followed by the raw DParam under
	/// READER_ACCESS_DENIED.
	/// </summary>
	public CreateNotificationContext CreateReaderEventReaderPinIncorrectNotification(IPanelEvent panelEvent, 
	                                                                                              Site site, 
	                                                                                              HardwarePanel panel, 
	                                                                                              Reader reader, 
	                                                                                              DoorBase door,
	                                                                                              string readerName)
	{
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "READER_ACCESS_DENIED")
		                          .WithStateVal("INCORRECT_PIN", panelEvent.DParam)
		                          .AddPanel(panel)
		                          .AddDoor(door)
		                          .AddReader(reader);
	}
	
	/// <summary>
	/// This elevator overload records INCORRECT_PIN without DParam, so its notifications carry one
	/// value fewer than those from the door overload.
	/// </summary>
	public CreateNotificationContext CreateReaderEventReaderPinIncorrectNotification(IPanelEvent panelEvent, 
	                                                                                 Site site, 
	                                                                                 HardwarePanel panel, 
	                                                                                 Reader reader, 
	                                                                                 Elevator elevator,
	                                                                                 string readerName)
	{
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "READER_ACCESS_DENIED")
		                          .WithStateVal("INCORRECT_PIN")
		                          .AddPanel(panel)
		                          .AddElevator(elevator)
		                          .AddReader(reader);
	}

	/// <summary>
	/// Records HOLIDAY under DOOR_TZ_STATE, with the whole DParam cast to the door mode and a fixed
	/// 0 as the third value.
	/// </summary>
	public CreateNotificationContext CreateDoorEventDoorHTZModeChangedNotification(IPanelEvent panelEvent, 
	                                                                               Site site, 
	                                                                               HardwarePanel panel, 
	                                                                               DoorBase door,
	                                                                               string doorName)
	{
		var tzMode = (DoorTimeZoneMode)panelEvent.DParam;
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "DOOR_TZ_STATE")
		                          .WithStateVal("HOLIDAY", tzMode, 0)
		                          .AddPanel(panel)
		                          .AddDoor(door);
	}
	
	/// <summary>
	/// Produces the same category, state and values as the holiday method above, so nothing in the
	/// result marks it as a debug event.
	/// </summary>
	public CreateNotificationContext CreateDoorEventDebugDoorHTZModeChangedNotification(IPanelEvent panelEvent, 
	                                                                                    Site site, 
	                                                                                    HardwarePanel panel, 
	                                                                                    DoorBase door,
	                                                                                    string doorName)
	{
		var tzMode = (DoorTimeZoneMode)panelEvent.DParam;
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "DOOR_TZ_STATE")
		                          .WithStateVal("HOLIDAY", tzMode, 0)
		                          .AddPanel(panel)
		                          .AddDoor(door);
	}
	
	/// <summary>
	/// SCHEDULE under DOOR_TZ_STATE. This is the only door mode method here that checks the panel
	/// model before naming the mode.
	/// </summary>
	public CreateNotificationContext CreateDoorEventDoorTZModeChangedNotification(IPanelEvent panelEvent, 
	                                                                              Site site, 
	                                                                              HardwarePanel panel, 
	                                                                              DoorBase door,
	                                                                              string doorName)
	{
		// Whether the panel model supports unmanaged doors decides which enum names the same
		// DParam number. Numeric value 2 can therefore give a different name depending on the
		// session.
		var isUnmanaged = PanelModelHelpers.SupportForUnmanagedDoors(panelEvent.Session.Has());
		// The mode is recorded as the enum name, not the number. Values outside either enum appear
		// as their decimal text.
		var tzMode = isUnmanaged ? ((UnmanagedDoorTimeZoneMode)panelEvent.DParam).ToString() : ((DoorTimeZoneMode)panelEvent.DParam).ToString();
		// The mode reaches WithStateVal as a string here, while the debug variant below passes the
		// enum value itself.
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId,
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, 
		                                              panelEvent.EventDate.ToLocalTime().DateTime, "DOOR_TZ_STATE")
		                          .WithStateVal("SCHEDULE", tzMode, 0)
		                          .AddPanel(panel)
		                          .AddDoor(door);
	}
	
	/// <summary>
	/// Always reads DParam as a DoorTimeZoneMode, including on panels that support unmanaged doors,
	/// which the method above checks for.
	/// </summary>
	public CreateNotificationContext CreateDoorEventDebugDoorTZModeChangedNotification(IPanelEvent panelEvent, 
	                                                                                   Site site, 
	                                                                                   HardwarePanel panel, 
	                                                                                   DoorBase door,
	                                                                                   string doorName)
	{
		var tzMode = (DoorTimeZoneMode)panelEvent.DParam;
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "DOOR_TZ_STATE")
		                          .WithStateVal("SCHEDULE", tzMode, 0)
		                          .AddPanel(panel)
		                          .AddDoor(door);
	}
	
	/// <summary>
	/// OTR under DOOR_TZ_STATE, with the mode from the whole DParam and a fixed 0; the non-debug
	/// method below gives the same result.
	/// </summary>
	public CreateNotificationContext CreateDoorEventDebugDoorOTZModeChangedNotification(IPanelEvent panelEvent, 
	                                                                                    Site site, 
	                                                                                    HardwarePanel panel, 
	                                                                                    DoorBase door,
	                                                                                    string doorName)
	{
		var tzMode = (DoorTimeZoneMode)panelEvent.DParam;
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "DOOR_TZ_STATE")
		                          .WithStateVal("OTR", tzMode, 0)
		                          .AddPanel(panel)
		                          .AddDoor(door);
	}
	
	/// <summary>
	/// Identical output to the debug OTR method above.
	/// </summary>
	public CreateNotificationContext CreateDoorEventDoorOTZModeChangedNotification(IPanelEvent panelEvent, 
	                                                                               Site site, 
	                                                                               HardwarePanel panel, 
	                                                                               DoorBase door,
	                                                                               string doorName)
	{
		var tzMode = (DoorTimeZoneMode)panelEvent.DParam;
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "DOOR_TZ_STATE")
		                          .WithStateVal("OTR", tzMode, 0)
		                          .AddPanel(panel)
		                          .AddDoor(door);
	}

	
	public CreateNotificationContext CreateDoorEventDoorTZStartNotification(IPanelEvent panelEvent, 
	                                                                        Site site, 
	                                                                        HardwarePanel panel, 
	                                                                        DoorBase door,
	                                                                        string doorName)
	{
        // Always returns null. Schedule-start events on a door produce no notification.
        return null;
    }

    public CreateNotificationContext CreateDoorEventDebugDoorTZStartNotification(IPanelEvent panelEvent, 
	                                                                             Site site, 
	                                                                             HardwarePanel panel, 
	                                                                             DoorBase door,
	                                                                             string doorName)
	{
        // Always returns null, so debug schedule-start events are dropped.
        return null;
    }

    public CreateNotificationContext CreateDoorEventDebugDoorRequestToExitIsDeniedNotification(IPanelEvent panelEvent, 
	                                                                                           Site site, 
	                                                                                           HardwarePanel panel, 
	                                                                                           DoorBase door,
	                                                                                           string doorName)
	{
		// Only the panel is attached. The door passed in is not linked to this notification.
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "DOOR_DEBUG")
		                          .WithStateVal("REX_DENIED")
		                          .AddPanel(panel);
	}

	/// <summary>
	/// DEBUG_ACTIVATED here and DEBUG_DEACTIVATED in the next method form a pair under PANEL_DEBUG,
	/// with only the panel attached.
	/// </summary>
	public CreateNotificationContext CreatePanelEventDebugPanelStartNotification(IPanelEvent panelEvent,
	                                                                             Site site,
	                                                                             HardwarePanel panel,
	                                                                             string panelName)
	{
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "PANEL_DEBUG")
		                          .WithStateVal("DEBUG_ACTIVATED")
		                          .AddPanel(panel);
	}
	
	/// <summary>
	/// Counterpart of the method above, differing only in the DEBUG_DEACTIVATED state.
	/// </summary>
	public CreateNotificationContext CreatePanelEventDebugPanelEndNotification(IPanelEvent panelEvent,
	                                                                           Site site,
	                                                                           HardwarePanel panel,
	                                                                           string panelName)
	{
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "PANEL_DEBUG")
		                          .WithStateVal("DEBUG_DEACTIVATED")
		                          .AddPanel(panel);
	}
	
	public CreateNotificationContext CreatePanelEventDebugPanelCoverNotification(IPanelEvent panelEvent,
	                                                                             Site site,
	                                                                             HardwarePanel panel,
	                                                                             string panelName)
	{
        // Always returns null. Debug cover events produce no notification, unlike the regular
        // cover event.
        return null;
    }

    public CreateNotificationContext CreateReaderEventDebugReaderCorrectPasswordNotification(IPanelEvent panelEvent,
	                                                                                         Site site,
	                                                                                         HardwarePanel panel,
	                                                                                         Reader reader,
	                                                                                         string readerName)
	{
        // Always returns null.
        return null;
    }
	
	public CreateNotificationContext CreateReaderEventDebugReaderKeypadNumberNotification(IPanelEvent panelEvent,
	                                                                                      Site site,
	                                                                                      HardwarePanel panel,
	                                                                                      Reader reader,
	                                                                                      string readerName)
	{
        // Always returns null.
        return null;
    }

    public CreateNotificationContext CreateReaderEventDebugReaderWrongPasswordNotification(IPanelEvent panelEvent,
	                                                                                       Site site,
	                                                                                       HardwarePanel panel,
	                                                                                       Reader reader,
	                                                                                       string readerName)
	{
        // Always returns null.
        return null;
    }
	
	public CreateNotificationContext CreatePanelEventDebugFlashBufferSetFreeByTimeOutNotification(IPanelEvent panelEvent,
	                                                                                              Site site,
	                                                                                              HardwarePanel panel,
	                                                                                              string panelName)
	{
        // Always returns null.
        return null;
    }

    public CreateNotificationContext CreateUserEventDebugUserHolidayTimeZoneModeNotification(IPanelEvent panelEvent,
	                                                                                          Site site,
	                                                                                          HardwarePanel panel,
	                                                                                          string panelName)
	{
		// WParam is read as a user time-zone mode. The same cast supplies the recorded state
		// value.
		var content = string.Format(Lang.Notifications.PanelDebugUserHolidayTzMode, panelName, (UserTimeZoneMode)panelEvent.WParam);
		// The cast accepts any WParam, including numbers with no named member, and passes that
		// value after USER_HTZ_MODE.
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "PANEL_DEBUG")
		                          .WithStateVal("USER_HTZ_MODE", (UserTimeZoneMode)panelEvent.WParam)
		                          .AddPanel(panel);
	}
	
	public CreateNotificationContext CreateUserEventDebugUserExpectingPinNotification(IPanelEvent panelEvent,
	                                                                                   Site site,
	                                                                                   HardwarePanel panel,
	                                                                                   string panelName)
	{
        // Always returns null.
        return null;
    }

    /// <summary>
    /// USER_HG takes WParam as it is, with no enum cast, unlike the user mode methods that cast it.
    /// </summary>
    public CreateNotificationContext CreateUserEventDebugUserHolidayGroupIndexNotification(IPanelEvent panelEvent,
	                                                                                        Site site,
	                                                                                        HardwarePanel panel,
	                                                                                        string panelName)
	{
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId,
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime,
		                                              panelEvent.EventDate.ToLocalTime().DateTime,
		                                              "PANEL_DEBUG")
		                          .WithStateVal("USER_HG", panelEvent.WParam)
		                          .AddPanel(panel);
	}

	
	public CreateNotificationContext CreateUserEventDebugUserTimeZoneModeNotification(IPanelEvent panelEvent,
	                                                                                   Site site,
	                                                                                   HardwarePanel panel,
	                                                                                   string panelName)
	{
		// WParam is read as a user time-zone mode, as in the holiday variant.
		var content = string.Format(Lang.Notifications.PanelDebugUserTzMode, panelName, (UserTimeZoneMode)panelEvent.WParam);
		// USER_TZ_MODE differs from the holiday method's USER_HTZ_MODE only by its state code;
		// both record the WParam cast as the second value.
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "PANEL_DEBUG")
		                          .WithStateVal("USER_TZ_MODE", (UserTimeZoneMode)panelEvent.WParam)
		                          .AddPanel(panel);
	}
	
	public CreateNotificationContext CreateUserEventDebugUserLastWorkingDateViolationNotification(IPanelEvent panelEvent,
	                                                                                              Site site,
	                                                                                              HardwarePanel panel,
	                                                                                              string panelName)
	{
		// Declared without values; both branches below assign every one, which the compiler checks
		// before the string is built.
		uint year, month, day, hour;
		var minutes = 0u;
		// The firmware build year picks how DParam packs the date. From 2018 on, the fields are
		// packed down to ten-minute steps: year offset from bit 17 up, month in bits 13-16, day in
		// bits 8-12, hour in bits 3-7, and tens of minutes in bits 0-2. For 2021-03-15 14:30 the
		// value is 21<<17 + 3<<13 + 15<<8 + 14<<3 + 3 = 2781043.
		if (panelEvent.Session.Version.FirmwareDate.Year >= 2018)
		{
			// The year is stored as an offset from 2000 with no mask, so every bit from 17 up
			// counts toward it.
			year = (panelEvent.DParam >> 17) + 2000u;
			// The four-bit mask allows months 0-15, and nothing here rejects values above 12, so a
			// month of 13 would appear as it is in the text.
			month = (panelEvent.DParam >> 13) & 0xf;
			// Five bits give days 0-31 with no calendar check against the month.
			day = (panelEvent.DParam >> 8) & 0x1f;
			// Five bits also allow hours 0-31, and nothing here limits them to 0-23.
			hour = (panelEvent.DParam >> 3) & 0x1f;
			// Only eight minute steps fit in three bits, so the minutes read are 0, 10, ..., 70.
			minutes = (panelEvent.DParam & 0x7) * 10u;
		}
		else
		{
			// Older firmware uses one byte each for year offset, month and day, from the top down.
			// The low byte is ignored and no time of day is carried, so 0x15030F00 reads as
			// 2021-3-15 0:0.
			year = (panelEvent.DParam >> 24) + 2000u;
			// A full byte each, so month and day can read up to 255 under the older layout.
			month = (panelEvent.DParam >> 16) & 0xff;
			day = (panelEvent.DParam >> 8) & 0xff;
			// Set explicitly so the string below shows midnight for the older layout.
			hour = 0u;
			minutes = 0u;
		}

		// Fields are not zero-padded, so the text looks like "2021-3-15 14:30" or "2021-3-5 9:0".
		// Anything parsing this string must accept one-digit fields.
		var s = $"{year}-{month}-{day} {hour}:{minutes}";
		// Filed under READER_DEBUG with only the panel attached. The date travels as the text s
		// after INVALID_LAST_WORK_DATE, not as a DateTime, so no parsing or range check happens
		// here.
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId,
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime,
		                                              panelEvent.EventDate.ToLocalTime().DateTime,
		                                              "READER_DEBUG")
		                          .WithStateVal("INVALID_LAST_WORK_DATE", s)
		                          .AddPanel(panel);
	}	
	
	/// <summary>
	/// Mirror of the last-working-date decoder, with INVALID_START_WORK_DATE as the state code.
	/// </summary>
	public CreateNotificationContext CreateUserEventDebugUserStartWorkingDateViolationNotification(IPanelEvent panelEvent,
	                                                                                               Site site,
	                                                                                               HardwarePanel panel,
	                                                                                               string panelName)
	{
		// Unlike the last-working-date method, hour and minutes get their zero here, and the older
		// branch leaves them alone.
		uint year, month, day, hour = 0, minutes = 0;
		// The packing is the same as in the last-working-date method. See the worked example
		// there. Hour and minutes start at zero so the older layout reports midnight.
		if (panelEvent.Session.Version.FirmwareDate.Year >= 2018)
		{
			// Same bit positions and masks as the last-working-date decoder, so a change to the
			// layout has to be made in both methods.
			year = (panelEvent.DParam >> 17) + 2000u;
			month = (panelEvent.DParam >> 13) & 0xf;
			day = (panelEvent.DParam >> 8) & 0x1f;
			hour = (panelEvent.DParam >> 3) & 0x1f;
			minutes = (panelEvent.DParam & 0x7) * 10u;
		}
		else
		{
			// For 0x15030F00 this gives 2021, 3 and 15 as in the other decoder, with 0:0 for the
			// time.
			year = (panelEvent.DParam >> 24) + 2000u;
			month = (panelEvent.DParam >> 16) & 0xff;
			day = (panelEvent.DParam >> 8) & 0xff;
		}

		// Same unpadded format as the last-working-date text, for example "2021-3-15 14:30".
		var s = $"{year}-{month}-{day} {hour}:{minutes}";
		// Also filed under READER_DEBUG with only the panel attached.
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId,
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime,
		                                              panelEvent.EventDate.ToLocalTime().DateTime,
		                                              "READER_DEBUG")
		                          .WithStateVal("INVALID_START_WORK_DATE", s)
		                          .AddPanel(panel);
	}

	public CreateNotificationContext CreateUserEventDebugUserIsMasterNotification(IPanelEvent panelEvent,
	                                                                              Site site,
	                                                                              HardwarePanel panel,
	                                                                              string panelName)
	{
        // Always returns null.
        return null;
    }

    public CreateNotificationContext CreateReaderEventReaderCardStartWorkingDateInvalidNotificaiton(IPanelEvent panelEvent, 
	                                                                                                 Site site, 
	                                                                                                 HardwarePanel panel, 
	                                                                                                 User user, 
	                                                                                                 Card card, 
	                                                                                                 Reader reader, 
	                                                                                                 string readerName, 
	                                                                                                 string userName, 
	                                                                                                 int siteCode, 
	                                                                                                 int cardNumber)
	{
		// Only the panel, reader and user are attached. This overload takes no door or elevator.
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "READER_ACCESS_DENIED")
		                          .WithStateVal("INVALID_START_WORK_DATE")
		                          .AddPanel(panel)
		                          .AddReader(reader)
		                          .AddUser(user, card);
	}

	/// <summary>
	/// This INVALID_LAST_WORK_DATE is an access denial with the user, card, reader and door
	/// attached. It is separate from the READER_DEBUG notification with the same state code, which
	/// carries a decoded date.
	/// </summary>
	public CreateNotificationContext CreateReaderEventReaderCardLastWorkingDateInvalidNotificaiton(IPanelEvent panelEvent, 
	                                                                                                Site site, 
	                                                                                                HardwarePanel panel, 
	                                                                                                User user, 
	                                                                                                Card card, 
	                                                                                                Reader reader, 
	                                                                                                DoorBase door,
	                                                                                                string readerName, 
	                                                                                                string userName, 
	                                                                                                int siteCode, 
	                                                                                                int cardNumber)
	{
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "READER_ACCESS_DENIED")
		                          .WithStateVal("INVALID_LAST_WORK_DATE")
		                          .AddPanel(panel)
		                          .AddReader(reader)
		                          .AddDoor(door)
		                          .AddUser(user, card);
	}
	
	/// <summary>
	/// Elevator overload of the last-working-date denial.
	/// </summary>
	public CreateNotificationContext CreateReaderEventReaderCardLastWorkingDateInvalidNotificaiton(IPanelEvent panelEvent, 
	                                                                                                Site site, 
	                                                                                                HardwarePanel panel, 
	                                                                                                User user, 
	                                                                                                Card card, 
	                                                                                                Reader reader, 
	                                                                                                Elevator elevator,
	                                                                                                string readerName, 
	                                                                                                string userName, 
	                                                                                                int siteCode, 
	                                                                                                int cardNumber)
	{
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "READER_ACCESS_DENIED")
		                          .WithStateVal("INVALID_LAST_WORK_DATE")
		                          .AddPanel(panel)
		                          .AddReader(reader)
		                          .AddElevator(elevator)
		                          .AddUser(user, card);
	}

	/// <summary>
	/// Records MASTER under READER_ACCESS_GRANTED with the user and card attached.
	/// </summary>
	public CreateNotificationContext CreateReaderEventReaderCardMasterNotificaiton(IPanelEvent panelEvent, 
	                                                                               Site site, 
	                                                                               HardwarePanel panel, 
	                                                                               User user, 
	                                                                               Card card, 
	                                                                               Reader reader, 
	                                                                               DoorBase door,
	                                                                               string readerName, 
	                                                                               string userName, 
	                                                                               int siteCode, 
	                                                                               int cardNumber)
	{
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "READER_ACCESS_GRANTED")
		                          .WithStateVal("MASTER")
		                          .AddPanel(panel)
		                          .AddDoor(door)
		                          .AddReader(reader)
		                          .AddUser(user, card);
	}
	
	/// <summary>
	/// Elevator overload of MASTER.
	/// </summary>
	public CreateNotificationContext CreateReaderEventReaderCardMasterNotificaiton(IPanelEvent panelEvent, 
	                                                                               Site site, 
	                                                                               HardwarePanel panel, 
	                                                                               User user, 
	                                                                               Card card, 
	                                                                               Reader reader, 
	                                                                               Elevator elevator,
	                                                                               string readerName, 
	                                                                               string userName, 
	                                                                               int siteCode, 
	                                                                               int cardNumber)
	{
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "READER_ACCESS_GRANTED")
		                          .WithStateVal("MASTER")
		                          .AddPanel(panel)
		                          .AddElevator(elevator)
		                          .AddReader(reader)
		                          .AddUser(user, card);
	}

	/// <summary>
	/// PIN_EXPECTED is a READER_STATUS, neither a grant nor a denial. The later PIN_VALID or
	/// INCORRECT_PIN states come from their own methods.
	/// </summary>
	public CreateNotificationContext CreateReaderEventReaderCardExpectPinNotificaiton(IPanelEvent panelEvent, 
	                                                                                  Site site, 
	                                                                                  HardwarePanel panel, 
	                                                                                  Reader reader, 
	                                                                                  DoorBase door,
	                                                                                  User user, 
	                                                                                  Card card, 
	                                                                                  string readerName, 
	                                                                                  string userName)
	{
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "READER_STATUS")
		                          .WithStateVal("PIN_EXPECTED")
		                          .AddPanel(panel)
		                          .AddDoor(door)
		                          .AddReader(reader)
		                          .AddUser(user, card);
	}
	
	/// <summary>
	/// Elevator overload of PIN_EXPECTED.
	/// </summary>
	public CreateNotificationContext CreateReaderEventReaderCardExpectPinNotificaiton(IPanelEvent panelEvent, 
	                                                                                  Site site, 
	                                                                                  HardwarePanel panel, 
	                                                                                  Reader reader, 
	                                                                                  Elevator elevator,
	                                                                                  User user, 
	                                                                                  Card card, 
	                                                                                  string readerName, 
	                                                                                  string userName)
	{
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "READER_STATUS")
		                          .WithStateVal("PIN_EXPECTED")
		                          .AddPanel(panel)
		                          .AddElevator(elevator)
		                          .AddReader(reader)
		                          .AddUser(user, card);
	}

	
	/// <summary>
	/// Records PIN_VALID under READER_ACCESS_GRANTED with the user and card attached and no extra
	/// value.
	/// </summary>
	public CreateNotificationContext CreateReaderEventReaderCardPinValidNotificaiton(IPanelEvent panelEvent, 
	                                                                                 Site site, 
	                                                                                 HardwarePanel panel, 
	                                                                                 Reader reader, 
	                                                                                 DoorBase door,
	                                                                                 User user, 
	                                                                                 Card card, 
	                                                                                 string readerName, 
	                                                                                 string userName, 
	                                                                                 int pinNumber)
	{
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "READER_ACCESS_GRANTED")
		                          .WithStateVal("PIN_VALID")
		                          .AddPanel(panel)
		                          .AddDoor(door)
		                          .AddReader(reader)
		                          .AddUser(user, card);
	}
	
	/// <summary>
	/// Elevator overload of PIN_VALID.
	/// </summary>
	public CreateNotificationContext CreateReaderEventReaderCardPinValidNotificaiton(IPanelEvent panelEvent, 
	                                                                                 Site site, 
	                                                                                 HardwarePanel panel, 
	                                                                                 Reader reader, 
	                                                                                 Elevator elevator,
	                                                                                 User user, 
	                                                                                 Card card, 
	                                                                                 string readerName, 
	                                                                                 string userName, 
	                                                                                 int pinNumber)
	{
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "READER_ACCESS_GRANTED")
		                          .WithStateVal("PIN_VALID")
		                          .AddPanel(panel)
		                          .AddElevator(elevator)
		                          .AddReader(reader)
		                          .AddUser(user, card);
	}

	/// <summary>
	/// Records USER_TZ_INDEX with the raw WParam, as USER_HG does.
	/// </summary>
	public CreateNotificationContext CreateUserEventDebugUserTimeZoneIndex(IPanelEvent panelEvent,
	                                                                       Site site,
	                                                                       HardwarePanel panel,
	                                                                       string panelName)
	{
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "PANEL_DEBUG")
		                          .WithStateVal("USER_TZ_INDEX", panelEvent.WParam)
		                          .AddPanel(panel);
	}
	/// <summary>
	/// DParam 0 gives OFF, and any non-zero value, such as 1 or 255, gives ON. The relay is
	/// attached through AddOutput.
	/// </summary>
	public CreateNotificationContext CreatePanelEventRelayChanged(IPanelEvent panelEvent, 
	                                                              Site site, 
	                                                              HardwarePanel panel, 
	                                                              string panelName,
	                                                              PanelRelayConfiguration relay,
	                                                              string relayName)
	{
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "OUTPUT_STATE")
		                          .WithStateVal(panelEvent.DParam == 0 ? "OFF" : "ON")
		                          .AddPanel(panel)
		                          .AddOutput(relay);
	}
	/// <summary>
	/// The formatted card number text follows LOCKED_CARD_FORMAT, so the caller decides how the
	/// number is written.
	/// </summary>
	public CreateNotificationContext CreateReaderLockedCardFormatNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, Reader reader, DoorBase door,
	                                                                          string readerName, string cardNumberFormatted)
	{
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "READER_CREDENTIAL_ERROR")
		                          .WithStateVal("LOCKED_CARD_FORMAT", cardNumberFormatted)
		                          .AddPanel(panel)
		                          .AddDoor(door)
		                          .AddReader(reader);
	}
	
	/// <summary>
	/// Elevator overload that records the same formatted text.
	/// </summary>
	public CreateNotificationContext CreateReaderLockedCardFormatNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, Reader reader, Elevator elevator,
	                                                                          string readerName, string cardNumberFormatted)
	{
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "READER_CREDENTIAL_ERROR")
		                          .WithStateVal("LOCKED_CARD_FORMAT", cardNumberFormatted)
		                          .AddPanel(panel)
		                          .AddElevator(elevator)
		                          .AddReader(reader);
	}

	/// <summary>
	/// Same category and state as CreateReaderEventReaderUnknownCardFormat, plus numberOfBits as an
	/// extra value.
	/// </summary>
	public CreateNotificationContext CreateReaderUnknownCardFormat(IPanelEvent panelEvent, 
	                                                               Site site, 
	                                                               HardwarePanel panel, 
	                                                               Reader reader, 
	                                                               DoorBase door,
	                                                               string readerName, 
	                                                               int numberOfBits)
	{
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "READER_CREDENTIAL_ERROR")
		                          .WithStateVal("UNKNOWN_CARD_FORMAT", numberOfBits)
		                          .AddPanel(panel)
		                          .AddDoor(door)
		                          .AddReader(reader);
	}
	
	/// <summary>
	/// Elevator overload that records the bit count.
	/// </summary>
	public CreateNotificationContext CreateReaderUnknownCardFormat(IPanelEvent panelEvent, 
	                                                               Site site, 
	                                                               HardwarePanel panel, 
	                                                               Reader reader, 
	                                                               Elevator elevator,
	                                                               string readerName, 
	                                                               int numberOfBits)
	{
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "READER_CREDENTIAL_ERROR")
		                          .WithStateVal("UNKNOWN_CARD_FORMAT", numberOfBits)
		                          .AddPanel(panel)
		                          .AddElevator(elevator)
		                          .AddReader(reader);
	}

	/// <summary>
	/// APB_VIOLATED_NOT_ALLOWED and the allowed variant share READER_APB_STATUS, so only the state
	/// code tells them apart.
	/// </summary>
	public CreateNotificationContext CreateReaderApbViolatedNotAllowedNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, 
	                                                                               User user, Card card, Reader reader, DoorBase door, 
	                                                                               string readerName, string userName, int siteCode, int cardNumber)
	{
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "READER_APB_STATUS")
		                          .WithStateVal("APB_VIOLATED_NOT_ALLOWED")
		                          .AddPanel(panel)
		                          .AddDoor(door)
		                          .AddReader(reader)
		                          .AddUser(user, card);
	}
	
	/// <summary>
	/// Elevator overload of the not-allowed anti-passback state.
	/// </summary>
	public CreateNotificationContext CreateReaderApbViolatedNotAllowedNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, 
	                                                                               User user, Card card, 
	                                                                               Reader reader, Elevator elevator,
	                                                                               string readerName, string userName, int siteCode, int cardNumber)
	{
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "READER_APB_STATUS")
		                          .WithStateVal("APB_VIOLATED_NOT_ALLOWED")
		                          .AddPanel(panel)
		                          .AddElevator(elevator)
		                          .AddReader(reader)
		                          .AddUser(user, card);
	}

	/// <summary>
	/// The allowed variant attaches the reader before the door, and its content otherwise matches
	/// the not-allowed method apart from the state code.
	/// </summary>
	public CreateNotificationContext CreateReaderApbViolatedButAllowedNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, 
	                                                                               User user, Card card, Reader reader, DoorBase door, 
	                                                                               string readerName, string userName, int siteCode, int cardNumber)
	{
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "READER_APB_STATUS")
		                          .WithStateVal("APB_VIOLATED_ALLOWED")
		                          .AddPanel(panel)
		                          .AddReader(reader)
		                          .AddDoor(door)
		                          .AddUser(user, card);
	}
	
	/// <summary>
	/// Elevator overload of APB_VIOLATED_ALLOWED.
	/// </summary>
	public CreateNotificationContext CreateReaderApbViolatedButAllowedNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, 
	                                                                               User user, Card card, 
	                                                                               Reader reader, Elevator elevator,
	                                                                               string readerName, string userName, int siteCode, int cardNumber)
	{
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "READER_APB_STATUS")
		                          .WithStateVal("APB_VIOLATED_ALLOWED")
		                          .AddPanel(panel)
		                          .AddReader(reader)
		                          .AddElevator(elevator)
		                          .AddUser(user, card);
	}
	
	/// <summary>
	/// Records MAN_TRAP under READER_ACCESS_DENIED. MAN_TRAP_INPUT_STATE is a separate category,
	/// set by CreateDoorForbidToUnlockInputNotification.
	/// </summary>
	public CreateNotificationContext CreateReaderDoorBannedFromUnlockingNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, User user, Card card, Reader reader, DoorBase door, string readerName, string userName, int siteCode, int cardNumber)
	{
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "READER_ACCESS_DENIED")
		                          .WithStateVal("MAN_TRAP")
		                          .AddPanel(panel)
		                          .AddReader(reader)
		                          .AddDoor(door)
		                          .AddUser(user, card);
	}
	
	/// <summary>
	/// Elevator overload of the MAN_TRAP denial.
	/// </summary>
	public CreateNotificationContext CreateReaderDoorBannedFromUnlockingNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel, User user, Card card, Reader reader, Elevator elevator, string readerName, 
	                                                                                 string userName, int siteCode, int cardNumber)
	{
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "READER_ACCESS_DENIED")
		                          .WithStateVal("MAN_TRAP")
		                          .AddPanel(panel)
		                          .AddReader(reader)
		                          .AddElevator(elevator)
		                          .AddUser(user, card);
	}
	
	/// <summary>
	/// The input status goes under MAN_TRAP_INPUT_STATE with the door attached.
	/// </summary>
	public CreateNotificationContext CreateDoorForbidToUnlockInputNotification(IPanelEvent panelEvent, 
	                                                                           Site site, 
	                                                                           HardwarePanel panel, 
	                                                                           DoorBase door,
	                                                                           string doorName, 
	                                                                           InputStatus inputStatus)
	{
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "MAN_TRAP_INPUT_STATE")
		                          .WithStateVal(inputStatus)
		                          .AddPanel(panel)
		                          .AddDoor(door);
	}
	
	public CreateNotificationContext CreatePanelActionFinishedNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel,
	                                                                        string panelName)
	{
        // Always returns null.
        return null;
    }

    public CreateNotificationContext CreatePanelActionStartedNotification(IPanelEvent panelEvent, Site site, HardwarePanel panel,
	                                                                       string panelName)
	{
        // Always returns null.
        return null;
    }

    /// <summary>
    /// The relay mode comes from the caller's tzMode rather than from DParam. SCHEDULE, HOLIDAY and
    /// ACTION share OUTPUT_TZ_STATE, each followed by the mode and a fixed 0.
    /// </summary>
    public CreateNotificationContext EventDebugPanelRelayTZModeChanged(IPanelEvent panelEvent, 
	                                                                Site site, 
	                                                                HardwarePanel panel, 
	                                                                string panelName,
	                                                                PanelRelayConfiguration relay,
	                                                                string relayName,
	                                                                OutputTimeZoneMode tzMode)
	{
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "OUTPUT_TZ_STATE")
		                          .WithStateVal("SCHEDULE", tzMode, 0)
		                          .AddPanel(panel)
		                          .AddOutput(relay);
	}

	/// <summary>
	/// HOLIDAY variant of the relay mode under OUTPUT_TZ_STATE.
	/// </summary>
	public CreateNotificationContext EventDebugPanelRelayHTZModeChanged(IPanelEvent panelEvent, 
	                                                                    Site site, 
	                                                                    HardwarePanel panel, 
	                                                                    string panelName,
	                                                                    PanelRelayConfiguration relay,
	                                                                    string relayName,
	                                                                    OutputTimeZoneMode tzMode)
	{
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId,
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime,
		                                              panelEvent.EventDate.ToLocalTime().DateTime,
		                                              "OUTPUT_TZ_STATE")
		                          .WithStateVal("HOLIDAY", tzMode, 0)
		                          .AddPanel(panel)
		                          .AddOutput(relay);
	}
	
	/// <summary>
	/// ACTION variant, the only output mode state without an input counterpart here.
	/// </summary>
	public CreateNotificationContext EventDebugPanelRelayTZModeChangedByAction(IPanelEvent panelEvent, 
	                                                                       Site site, 
	                                                                       HardwarePanel panel, 
	                                                                       string panelName,
	                                                                       PanelRelayConfiguration relay,
	                                                                       string relayName,
	                                                                       OutputTimeZoneMode tzMode)
	{
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId,
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime,
		                                              panelEvent.EventDate.ToLocalTime().DateTime,
		                                              "OUTPUT_TZ_STATE")
		                          .WithStateVal("ACTION", tzMode, 0)
		                          .AddPanel(panel)
		                          .AddOutput(relay);
	}

	/// <summary>
	/// Input counterpart under INPUT_TZ_STATE; only SCHEDULE and HOLIDAY have input methods in this
	/// class.
	/// </summary>
	public CreateNotificationContext EventDebugPanelInputTZModeChanged(IPanelEvent panelEvent, 
	                                                                Site site, 
	                                                                HardwarePanel panel, 
	                                                                string panelName,
	                                                                PanelInputConfiguration input,
	                                                                string inputName,
	                                                                InputTimeZoneMode tzMode)
	{
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "INPUT_TZ_STATE")
		                          .WithStateVal("SCHEDULE", tzMode, 0)
		                          .AddPanel(panel)
		                          .AddInput(input);
	}
	
	/// <summary>
	/// HOLIDAY variant of the input mode.
	/// </summary>
	public CreateNotificationContext EventDebugPanelInputHTZModeChanged(IPanelEvent panelEvent, 
	                                                                    Site site, 
	                                                                    HardwarePanel panel, 
	                                                                    string panelName,
	                                                                    PanelInputConfiguration input,
	                                                                    string inputName,
	                                                                    InputTimeZoneMode tzMode)
	{
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "INPUT_TZ_STATE")
		                          .WithStateVal("HOLIDAY", tzMode, 0)
		                          .AddPanel(panel)
		                          .AddInput(input);
	}

	/// <summary>
	/// Records POWER_STATUS followed by the status enum and the raw ADC value, in parameter order.
	/// </summary>
	public CreateNotificationContext CreatePanelEventPanelSystemPowerStatus(IPanelEvent panelEvent,
	                                                                        Site site,
	                                                                        HardwarePanel panel,
	                                                                        string panelName, 
	                                                                        SystemPowerStatus sysPowerStatus,
	                                                                        uint sysAdcValue)
	{
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "PANEL_STATUS")
		                          .WithStateVal("POWER_STATUS", sysPowerStatus, sysAdcValue)
		                          .AddPanel(panel);
	}

	/// <summary>
	/// The extra values go status, then charge mode, then ADC value, which is not the parameter
	/// order. Any consumer that reads them by position depends on this order.
	/// </summary>
	public CreateNotificationContext CreatePanelEventPanelBatteryStatus(IPanelEvent panelEvent, 
	                                                                    Site site, 
	                                                                    HardwarePanel panel, 
	                                                                    string panelName,
	                                                                    BatteryStatus batteryStatus, 
	                                                                    uint batteryPowerAdcValue,
	                                                                    BatteryChargeMode batteryChargeMode)
	{
		return NotificationHelpers.CreateNotification(site.CustomerId, panel.PartitionId, 
		                                              panelEvent.EventDate.ToUniversalTime().UtcDateTime, panelEvent.EventDate.ToLocalTime().DateTime, "PANEL_BATTERY_STATE")
		                          .WithStateVal("BATTERY_STATUS", batteryStatus, batteryChargeMode, batteryPowerAdcValue)
		                          .AddPanel(panel);
	}
}
