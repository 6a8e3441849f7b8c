/*
 * Door event data built on DeviceTriggerBase. It copies the device fields into door-named
 * properties and sets the device type to Door. The panel-event constructor takes its time from the
 * event date and decodes DParam by event type. The result is a time zone mode with its source, an
 * override mode with its type, or a security level.
 */
#region

using System;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ByteTools;
using ProtectorNet.Controllers.Gen1.Abstract;

#endregion

namespace ProtectorNet.Linking.Triggers
{
	public class DoorTrigger : DeviceTriggerBase
	{
		public DoorTrigger(IPanelSession panelSession, int deviceId, int deviceIndex, string deviceName,
			DoorTriggers triggerType, DateTime occuredOn)
			: base(panelSession, deviceId, deviceIndex, deviceName, occuredOn)
		{
			DeviceType = ACETriggerType.Door;
			TriggerType = triggerType;
			DoorId = deviceId;
			DoorIndex = deviceIndex;
			DoorName = deviceName;
		}

		/// <summary>
		/// EventDate is converted with LocalDateTime, so OccuredOn is in the server's local zone
		/// whatever the event's offset.
		/// </summary>
		public DoorTrigger(IPanelSession panelSession, int deviceId, int deviceIndex, string deviceName,
			DoorTriggers triggerType, IPanelEvent panelEvent)
			: base(panelSession, deviceId, deviceIndex, deviceName, panelEvent.EventDate.LocalDateTime)
		{
			DeviceType = ACETriggerType.Door;
			TriggerType = triggerType;
			DoorId = deviceId;
			DoorIndex = deviceIndex;
			DoorName = deviceName;

			// Event types not listed leave every nullable mode, override and security field null,
			// so consumers must check which one is set.
			switch ((EventDoor) panelEvent.EventType)
			{
				case EventDoor.EventDoorTZModeChanged:
					TimeZoneMode = (DoorTimeZoneMode) panelEvent.DParam;
					TimeZoneType = Triggers.TimeZoneType.Schedule;
					break;
				case EventDoor.EventDoorHTZModeChanged:
					TimeZoneMode = (DoorTimeZoneMode) panelEvent.DParam;
					TimeZoneType = Triggers.TimeZoneType.Holiday;
					break;
				case EventDoor.EventDoorOTZModeChanged:
					TimeZoneMode = (DoorTimeZoneMode) panelEvent.DParam;
					TimeZoneType = Triggers.TimeZoneType.OTR;
					break;
				case EventDoor.EventDoorTzModeOverrideEnabled:
					OverrideMode = (DoorTimeZoneMode) panelEvent.DParam;
					OverrideType = Controllers.Gen1.Abstract.OverrideTypes.Resume;
					break;
				case EventDoor.EventDoorTzModeOverrideEnabledWithAutoResume:
					OverrideMode = (DoorTimeZoneMode) panelEvent.DParam;
					OverrideType = Controllers.Gen1.Abstract.OverrideTypes.Schedule;
					break;
				// Here DParam carries two values: the helper, shifting by 16, returns the override
				// time and gives the mode through its out parameter.
				case EventDoor.EventDoorTzModeOverrideEnabled2:
					OverrideType = Controllers.Gen1.Abstract.OverrideTypes.Time;
					OverrideTime = ByteHelpers.ExtractShiftedValues<int, DoorTimeZoneMode>(panelEvent.DParam, 16, out DoorTimeZoneMode mode);
					OverrideMode = mode;
					break;
				case EventDoor.EventDoorSecurityLevelChanged:
					// Only the low value of the Nibble built from DParam's byte becomes the
					// security level.
					var secLevel = new Nibble {values = (byte) panelEvent.DParam};
					SecurityLevel = secLevel.GetLowValue();
					break;
			}
		}

		public DoorTriggers TriggerType { get; set; }
		public int? CameraDeviceId { get; set; }
		public string CameraDeviceType { get; set; }
		public string CameraTime { get; set; }
		public int DoorId { get; set; }
		public int DoorIndex { get; set; }
		public string DoorName { get; set; }
		public DoorTimeZoneMode? OverrideMode { get; set; }
		public Controllers.Gen1.Abstract.OverrideTypes? OverrideType { get; set; }
		public int? OverrideTime { get; set; }
		public int? SecurityLevel { get; set; }
		public DoorTimeZoneMode? TimeZoneMode { get; set; }
		public TimeZoneType? TimeZoneType { get; set; }
	}
}
