#region

using System;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
#pragma warning disable 1591

#endregion


namespace ProtectorNet.Linking.Triggers
{
	/// <summary>
	/// Numbering starts at 1 and counts up implicitly to Denied_by_access_information_disabled.
	/// PanelReset and ScheduleScheduleUnlockMode restart the count at fixed values, so members may
	/// be added only at the end of a run.
	/// </summary>
	public enum PanelTriggers : byte
	{
		LogonSuccess = 0x01,
		LogonFailed,
		LogonDisabled,
		ReaderOff,
		ReaderOn,
		ReaderFeedback,
		AccessGranted,
		HolidayGranted,
		OTRGranted,
		UserSecurityLevel,
		UserCodeAccess,
		AsIsGranted,
		OutputOn,
		OutputOff,
		LostOutputControlForOutput,
		ClearedLostOutputControlForOutput,
		InvalidPin,
		InvalidAccess,
		AccessModeEntered,
		ProximityOK,
		ProximityBypassed,
		CorrectPinEnteredProxFailed,
		ProxNotCheckedTimeout,
		ProxNotCheckedForcedOpen,
		DaySetup,
		DoorOutputSetup,
		UserSetup,
		MainPowerGood,
		MainPowerFault,
		BatteryGood,
		BatteryBad,
		BatteryTestFailed,
		ConfigurationChanged,
		MainPowerFailure,
		MainPowerRestored,
		AnalogInputCoded,
		ExitButtonBypass,
		ExitButtonNormal,
		InputValid,
		InputActive,
		InputShort,
		InputOpen,
		InputNoise,
		InputInvalid,
		InputFengShui1,
		ValidButDelayed,
		OutputsSetFromSoftwareCommand,
		OutputsReturningToNormal,
		InputReset,
		AreaOccupancy,
		AreaNoOccupancy,
		RequestToExit,
		Access,
		Denied,
		RequestValidPIN,
		RequestInvalidPIN,
		WaitingForPIN,
		Egress,
		InvalidityNoisyInput,
		TimeZoneInvalid,
		NotInTimeZone,
		TimeZoneCheckNoEntry,
		Request_to_exit_valid_in_area_not_accessible,
		Access_valid_in_area_not_accessible,
		Denied_by_anti_passback_rule,
		Request_to_exit_valid_in_lockout_area,
		Access_valid_in_lockout_area,
		Denied_by_use_limit,
		Denied_by_lockout_mode,
		Access_valid_in_area_without_a_positive_entry,
		Denied_by_expiration_date,
		Denied_by_disable_date,
		Denied_by_lack_of_activation,
		Door_forced_open,
		Door_held_open,
		Sounder_on,
		Sounder_off,
		Sounder_on_sounder_key_was_pressed,
		Door_lock_secured,
		Door_forced_open_alarm_reset,
		Door_held_open_alarm_reset,
		Door_latched,
		Door_unlatched,
		Radio_low_battery,
		Radio_no_wireless_detected,
		Radio_wireless_detected,
		Fire_alarm,
		Reset_of_alarms,
		Denied_by_access_information_disabled,

		PanelReset = 0xD4,
		Elevator_drive_control_1_activated,
		Elevator_drive_control_2_activated,
		Elevator_drive_control_deactivated,

		ScheduleScheduleUnlockMode = 0xE1
	}

	public class PanelTrigger : DeviceTriggerBase
	{
		public PanelTrigger(IPanelSession session, int deviceId, int deviceIndex, string deviceName,
			PanelTriggers triggerType, DateTime occuredOn) : base(session, deviceId, deviceIndex, deviceName,
			occuredOn)
		{
			// session is dereferenced here and in the base constructor, so the null-conditional
			// checks below never see null.
			PanelId = (int) session.PanelId;
			PanelType = session?.FirmwareDeviceType ?? FirmwareDeviceType.Unknown;
			PanelMacAddress = session.MacAddress;
			TriggerType = triggerType;
			SiteId = session.SiteId;
			// When the panel has a time zone, StartedOn is the panel's local time. This overwrites
			// the server-local StartedOn set by the base constructor.
			StartedOn = session?.TimeZoneInfo == null
				? DateTime.Now
				: TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, session.TimeZoneInfo);
		}

		public FirmwareDeviceType PanelType { get; set; }
		public int SiteId { get; set; }

		public PanelTriggers TriggerType { get; set; }
	}
}
