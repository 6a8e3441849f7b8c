#region

using System;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ByteTools;
using ProtectorNet.Controllers.Gen1.Abstract;

#endregion

namespace ProtectorNet.Linking.Triggers
{
	/// <summary>
	/// The explicit byte values are part of the trigger contract, so changing one changes what
	/// existing automations match.
	/// </summary>
	public enum DoorTriggers : byte
	{
		DoorOpen = 0x00,
		DoorClose = 0x01,
		InvalidPin = 0x02,
		InvalidAccess = 0x03,
		DaySetup = 0x04,
		ScheduleRead = 0x05,
		ScheduleChanged = 0x06,
		DoorForceOpened = 0x07,
		DoorHeldOpen = 0x08,
		DoorControltostandardmodeattempt = 0x09,
		ValidAccess = 0x0A,
		OTRTimedOut = 0x0B,
		DoorLockSecureReset = 0x0C,
		ForcedOpenReset = 0x0D,
		HeldOpenReset = 0x0E,
		DailyScheduleEventStarted = 0x0F,
		DailyScheduleEventEnded = 0x10,
		PositiveCamera5TimeReached = 0x11,
		PositiveCamera10TimeReached = 0x12,
		PositiveCameraAlarmReset = 0x13,
		NegativeCamera5TimeReached = 0x14,
		NegativeCamera10TimeReached = 0x15,
		NegativeCameraAlarmReset = 0x16,
		DailyScheduleReaderEventStarted = 0x17,
		DailyScheduleReaderEventEnded = 0x18
	}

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
		/// Reads the panel event's EventType and DParam to fill the schedule, override or
		/// security-level fields. Fields for other event types stay null.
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

			switch ((EventDoor) panelEvent.EventType)
			{
				case EventDoor.scheduleUnlockMode:
					TimeZoneMode = (DoorTimeZoneMode) panelEvent.DParam;
					TimeZoneType = Triggers.TimeZoneType.Schedule;
					break;
				case EventDoor.scheduleHolidayMode:
					TimeZoneMode = (DoorTimeZoneMode) panelEvent.DParam;
					TimeZoneType = Triggers.TimeZoneType.Holiday;
					break;
				case EventDoor.scheduleOTRMode:
					TimeZoneMode = (DoorTimeZoneMode) panelEvent.DParam;
					TimeZoneType = Triggers.TimeZoneType.OTR;
					break;
				case EventDoor.doorOverridejustnow:
					OverrideMode = (DoorTimeZoneMode) panelEvent.DParam;
					OverrideType = Controllers.Gen1.Abstract.OverrideTypes.JustNow;
					break;
				case EventDoor.doorOverridenowuntilnext:
					OverrideMode = (DoorTimeZoneMode) panelEvent.DParam;
					OverrideType = Controllers.Gen1.Abstract.OverrideTypes.Untill;
					break;
				case EventDoor.doorOverrideforXseconds:
					OverrideType = Controllers.Gen1.Abstract.OverrideTypes.Seconds;
					// For a timed override, DParam carries the mode together with the duration.
					// The duration is extracted with a 16-bit shift and the mode comes back
					// through the out parameter.
					OverrideTime = panelEvent.DParam.ExtractShiftedValues(16, out DoorTimeZoneMode mode);
					OverrideMode = mode;
					break;
				case EventDoor.userAccessUsingSecurityLevel:
					// Only the low nibble of the DParam byte is used as the security level.
					var secLevel = new Nibble {values = (byte) panelEvent.DParam};
					SecurityLevel = secLevel.GetLowValue();
					break;
				case EventDoor.userAccessUsingCode: break;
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
