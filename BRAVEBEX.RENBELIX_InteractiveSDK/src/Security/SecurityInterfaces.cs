// BRAVEBEX.RENBELIX_InteractiveSDK C# Wrapper Interface 
//
// Notes: This is the master .NET 2.0+ unaware interface that describes the ITv2 support.
//
using System;

namespace BRAVEBEX.RENBELIX_InteractiveSDK.Security
{
	/// <summary>
	/// Selector values fall in decimal hundreds: common data runs from 1 to 5, zone data starts at
	/// 0x64 (100), partition data at 0xC8 (200) and access-code data at 0x12C (300). A
	/// DataUpdateNotification handler receives an array of these values.
	/// </summary>
	public enum SecurityDataSelector						// Table attached to 'SecurityDataUpdateNotification' event
	{
		/// <summary>
		/// Unknown is 0, the default of any enum slot never assigned, so each element of a freshly
		/// created SecurityDataSelector array reads as Unknown.
		/// </summary>
		Unknown									= 0x00,

		// Common data
		SystemIndex								= 0x01,
		Label									= 0x02,
		Value									= 0x03,
		Length									= 0x04,
		Attributes								= 0x05,

		// Zone specific
		OpenClose								= 0x64,
		/// <summary>
		/// Zone selectors are contiguous from OpenClose 0x64 through Delinquency 0x6E, eleven
		/// values in all; the blank lines inside the group skip no value.
		/// </summary>
		Bypass									= 0x65,
		Tamper									= 0x66,
		LowBattery								= 0x67,
		Trouble									= 0x68,
	

		ChimeEnabled							= 0x69,
		Masked									= 0x6A,
		LowSensitivity							= 0x6B,
	
		Alarm									= 0x6C,
		Fault									= 0x6D,
		Delinquency								= 0x6E,
	
		// Partition specific
		PartitionArmingLevelStatus				= 0xC8,

		/// <summary>
		/// Partition selectors are contiguous from 0xC8 to 0xD5 (200 to 213), fourteen values,
		/// ending with PartitionBuzzerStatus.
		/// </summary>
		PartitionAudibleBellStatus				= 0xC9,
		PartitionAlarmInMemoryStatus			= 0xCA,
		PartitionQuickExitStatus				= 0xCB,
		PartitionReadyStatus					= 0xCC,
		PartitionExitDelayStatus				= 0xCD,
		PartitionEntryDelayStatus				= 0xCE,
		PartitionBusyStatus						= 0xCF,
		PartitionBypassStatus					= 0xD0,
		PartitionBlankStatus					= 0xD1,
		PartitionTroubleStatus					= 0xD2,
		PartitionDoorChimeStatus				= 0xD3,
		PartitionAlarmStatus					= 0xD4,
		PartitionBuzzerStatus					= 0xD5,

		// AccessCode & AccessCode Indexes
		AlarmInMemory							= 0x12C,
		ZoneNumber								= 0x12D,
		VirtualZoneStatus						= 0x12E,
		AlarmTypes								= 0x12F,
		// Names of the newer SDK surface that the bridge calls.
		StateDataAlarm = Alarm,
		StateDataAlarmMemory = AlarmInMemory,
		StateDataBypass = Bypass,
		StateDataTrouble = Trouble,
		/// <summary>
		/// The aliases land in different groups. StateDataAlarm and StateDataBypass map to the zone
		/// values 0x6C and 0x65, StateDataArmed maps to the partition value 0xC8, and
		/// StateDataAlarmMemory maps to AlarmInMemory 0x12C, not to PartitionAlarmInMemoryStatus
		/// 0xCA.
		/// </summary>
		StateDataArmed = PartitionArmingLevelStatus,
		StateDataAudibleBell = PartitionAudibleBellStatus,
		StateDataReady = PartitionReadyStatus,
		StateDataQuickExit = PartitionQuickExitStatus,
		StateDataExitDelay = PartitionExitDelayStatus,
		StateDataEntryDelay = PartitionEntryDelayStatus,
		StateDataBusy = PartitionBusyStatus,
		StateDataBlank = PartitionBlankStatus,
		DoorChimeEnabled = PartitionDoorChimeStatus,
		StateDataOpenClose = OpenClose,
		StateDataDelinquency = Delinquency,
		StateDataLowBattery = LowBattery,
		StateDataFault = Fault,
		StateDataTamper = Tamper,
		StateDataLowSensitivity = LowSensitivity,
		StateDataMasked = Masked,
		/// <summary>
		/// These values continue from 0x130 (304) to 0x139 (313), directly after AlarmTypes 0x12F.
		/// They therefore sit in the access-code numeric range whatever they describe, so ZoneType
		/// and ChimeFunction share that range with DuressCode.
		/// </summary>
		StateDataAudibleBellType = 0x130,
		ZoneType = 0x131,
		BellSquawk = 0x132,
		CanBypassZone = 0x133,
		DuressCode = 0x134,
		OneTimeUse = 0x135,
		RemoteAccessEnabled = 0x136,
		Supervisor = 0x137,
		ChimeFunction = 0x138,
		BypassEnable = 0x139,
	}

	/// <summary>
	/// The category is the second argument of SecurityGeneralNotificationEventHandler and is passed
	/// next to a SecurityEventType.
	/// </summary>
	public enum SecurityEventCategory
	{
		Unknown									=			0,
		Programming								=			1,
		SystemState								=			2,
		VirtualKeypad							=			3,
		// Names of the newer SDK surface that the bridge calls.
		Information = SystemState,
		/// <summary>
		/// Information equals SystemState (2) and InformationLED equals VirtualKeypad (3).
		/// Troubles, EventBuffer and EventNotification take the new values 4 to 6.
		/// </summary>
		InformationLED = VirtualKeypad,
		Troubles = 4,
		EventBuffer = 5,
		EventNotification = 6,
	}

	/// <summary>
	/// Event types are numbered in blocks: 1 for programming, then 1000 to 1005, then 2000 to 2003.
	/// The block that a value falls in groups it with its neighbours.
	/// </summary>
	public enum SecurityEventType
	{
		Unknown									=			0,
		Programming								=			1,

		RemoteBufferOverload					=			1000,
		TimeDate								=			1001,
		StateInfo								=			1002,
		AccessCodePartitionAssignments			=			1003,
		BuzzerType								=			1004,

		KeyPressed								=			2000,
		LCDUpdate								=			2001,
		LCDCursor								=			2002,
		LEDStatus								=			2003,
		// Names of the newer SDK surface that the bridge calls.
		Assignment = AccessCodePartitionAssignments,
		Buzzer = BuzzerType,
		TimeDateUpdate = TimeDate,
		/// <summary>
		/// SecurityEventType.Troubles is 1005, while SecurityEventCategory.Troubles is 4. The
		/// shared name does not mean a shared value, so compare each only with its own enum.
		/// </summary>
		Troubles = 1005,
	}

	public enum TextAttribute
	{
		/// <summary>
		/// As in most enums in this file, Not_Available is -1 and Unknown is 0, so
		/// default(TextAttribute) is Unknown and never Not_Available. Real values start at 1.
		/// </summary>
		Not_Available							=			-1,
		Unknown									=			0x00,
		Normal									=			1,
		Blinking								=			2,
	}

	// Assigned by panel and appear on the front of the keypad box.
	// Suffix 'Short' indicates 'Press' or 'Release' event and 'Long' indicates 'Hold' event
	public enum VirtualKeypadKey
	{
		Not_Available							=			-1,
		Unknown									=			0x00,
		/// <summary>
		/// Digit keys are offset by one: Key_0_Short is 1 and Key_9_Short is 10, so digit d maps to
		/// d + 1, not to d.
		/// </summary>
		Key_0_Short								=			1,
		Key_1_Short								=			2,
		Key_2_Short								=			3,
		Key_3_Short								=			4,
		Key_4_Short								=			5,
		Key_5_Short								=			6,
		Key_6_Short								=			7,
		Key_7_Short								=			8,
		Key_8_Short								=			9,
		Key_9_Short								=			10,
		Key_Star_Short							=			11,
		Key_Pound_Short							=			12,
		Key_Fire_Short							=			13,
		Key_Aux_Short							=			14,
		Key_Panic_Short							=			15,
		Key_Func1_Short							=			16,
		Key_Func2_Short							=			17,
		Key_Func3_Short							=			18,
		Key_Func4_Short							=			19,
		Key_Func5_Short							=			20,
		Key_ArrowR_Short						=			21,
		Key_ArrowL_Short						=			22,
		Key_ArrowLR_Short						=			23,
		Key_FireD_Short							=			24,
		Key_AuxD_Short							=			25,
		Key_PanicD_Short						=			26,
		Key_Func15_Short						=			27,
		Key_Func25_Short						=			28,
		Key_Func35_Short						=			29,
		Key_Func45_Short						=			30,
		Key_FireSide_Short						=			31,
		Key_AuxSide_Short						=			32,
		Key_PanicSide_Short						=			33,

		/// <summary>
		/// Each Long key is its Short key plus 100. For example, Key_5_Short is 6 and Key_5_Long is
		/// 106, and Key_PanicSide_Long 133 matches Key_PanicSide_Short 33.
		/// </summary>
		Key_0_Long								=			101,
		Key_1_Long								=			102,
		Key_2_Long								=			103,
		Key_3_Long								=			104,
		Key_4_Long								=			105,
		Key_5_Long								=			106,
		Key_6_Long								=			107,
		Key_7_Long								=			108,
		Key_8_Long								=			109,
		Key_9_Long								=			110,
		Key_Star_Long							=			111,
		Key_Pound_Long							=			112,
		Key_Fire_Long							=			113,
		Key_Aux_Long							=			114,
		Key_Panic_Long							=			115,
		Key_Func1_Long							=			116,
		Key_Func2_Long							=			117,
		Key_Func3_Long							=			118,
		Key_Func4_Long							=			119,
		Key_Func5_Long							=			120,
		Key_ArrowR_Long							=			121,
		Key_ArrowL_Long							=			122,
		Key_ArrowLR_Long						=			123,
		Key_FireD_Long							=			124,
		Key_AuxD_Long							=			125,
		Key_PanicD_Long							=			126,
		Key_Func15_Long							=			127,
		Key_Func25_Long							=			128,
		Key_Func35_Long							=			129,
		Key_Func45_Long							=			130,
		Key_FireSide_Long						=			131,
		Key_AuxSide_Long						=			132,
		Key_PanicSide_Long						=			133,

	}

	/// <summary>
	/// The six AccessCodeAttributes*State enums share one layout: Not_Available -1, Unknown 0, the
	/// enabled state 1 and the disabled state 2, with Enabled, Disabled and AttributeAllowed as
	/// aliases. IAccessCodeAttributes exposes one of each as a settable property beside
	/// WriteAccessCodeAttributes.
	/// </summary>
	public enum AccessCodeAttributesCanBypassZoneState
	{
		Not_Available							=			-1,
		Unknown									=			0,
		CanBypassZone_Enabled					=			1,
		CanBypassZone_Disabled					=			2,
		// Names of the newer SDK surface that the bridge calls.
		Enabled = CanBypassZone_Enabled,
		Disabled = CanBypassZone_Disabled,
		/// <summary>
		/// AttributeAllowed is the same value as Enabled (1), so the two cannot be told apart. The
		/// same holds in each of the six attribute enums.
		/// </summary>
		AttributeAllowed = CanBypassZone_Enabled,
	}
	public enum AccessCodeAttributesRemoteAccessState
	{
		Not_Available							=			-1,
		Unknown									=			0,
		RemoteAccess_Enabled					=			1,
		RemoteAccess_Disabled					=			2,
		// Names of the newer SDK surface that the bridge calls.
		Enabled = RemoteAccess_Enabled,
		Disabled = RemoteAccess_Disabled,
		AttributeAllowed = RemoteAccess_Enabled,
	}
	public enum AccessCodeAttributesOneTimeUseState
	{
		Not_Available							=			-1,
		Unknown									=			0,
		OneTimeUse_Enabled						=			1,
		OneTimeUse_Disabled						=			2,
		// Names of the newer SDK surface that the bridge calls.
		Enabled = OneTimeUse_Enabled,
		Disabled = OneTimeUse_Disabled,
		AttributeAllowed = OneTimeUse_Enabled,
	}
	public enum AccessCodeAttributesBellSquawkState
	{
		Not_Available							=			-1,
		Unknown									=			0,
		BellSquawk_Enabled						=			1,
		BellSquawk_Disabled						=			2,
		// Names of the newer SDK surface that the bridge calls.
		Enabled = BellSquawk_Enabled,
		Disabled = BellSquawk_Disabled,
		AttributeAllowed = BellSquawk_Enabled,
	}
	 
	public enum AccessCodeAttributesSupervisorState
	{
		Not_Available							=			-1,
		Unknown									=			0,
		Supervisor_Enabled						=			1,
		Supervisor_Disabled						=			2,
		// Names of the newer SDK surface that the bridge calls.
		Enabled = Supervisor_Enabled,
		Disabled = Supervisor_Disabled,
		AttributeAllowed = Supervisor_Enabled,
	}

	public enum AccessCodeAttributesDuressCodeState
	{
		Not_Available							=			-1,
		Unknown									=			0,
		DuressCode_Enabled						=			1,
		DuressCode_Disabled						=			2,
		// Names of the newer SDK surface that the bridge calls.
		Enabled = DuressCode_Enabled,
		Disabled = DuressCode_Disabled,
		AttributeAllowed = DuressCode_Enabled,
	}

	/// <summary>
	/// PlainText is an alias of Numeric, value 1, which is the only credential kind besides the
	/// sentinels. IAccessCredentials exposes CredentialsType with a getter only.
	/// </summary>
	public enum AccessCredentialsType
	{
		Not_Available							=			-1,
		Unknown									=			0x00,
		Numeric									=			1,
		// Names of the newer SDK surface that the bridge calls.
		PlainText = Numeric,
	}

	/// <summary>
	/// IPartition.ArmPartitionWithAccessCredentials takes this enum to request arming, and
	/// IPartitionStateData.PartitionArmed uses it to report state. Disarmed is a member here, while
	/// disarming has its own method, DisarmPartitionWithAccessCredentials.
	/// </summary>
	public enum PartitionArmedState
	{
		Not_Available							=			-1,
		Unknown									=			0x00,
		Disarmed								=			1,
		StayArmed								=			2, 
		AwayArmed								=			3, 
		StayArmedWithNoEntryDelay				=			4, 
		AwayArmedWithNoEntryDelay				=			5, 
		NightModeArmed							=			6,
		// Names of the newer SDK surface that the bridge calls.
		ArmedAway = AwayArmed,
		ArmedAwayInstant = AwayArmedWithNoEntryDelay,
		ArmedStay = StayArmed,
		/// <summary>
		/// ArmedStay and ArmedStayDelayed are both StayArmed (2), and ArmedStayInstant and
		/// ArmedStayImmediate are both 4. A value read back therefore cannot show which name of a
		/// pair was used.
		/// </summary>
		ArmedStayDelayed = StayArmed,
		ArmedStayInstant = StayArmedWithNoEntryDelay,
		ArmedStayImmediate = StayArmedWithNoEntryDelay,
		ArmedStayNight = NightModeArmed,
		/// <summary>
		/// Values 7 to 9 have no counterpart among the older names, which cover only 1 to 6.
		/// </summary>
		ArmedStayNightInstant = 7,
		ArmedAwayBypass = 8,
		ArmedAwayBypassInstant = 9,
	}

	/// <summary>
	/// Many two-state partition enums put the active condition at 1 and the inactive one at 2, as
	/// with Alarm_In_Memory 1 and No_Alarm_In_Memory 2 here. The layout differs in several enums
	/// below, so check each enum before comparing with a literal.
	/// </summary>
	public enum PartitionAlarmMemoryState
	{
		Not_Available							=			-1,
		Unknown									=			0x00,
		Alarm_In_Memory							=			1,
		No_Alarm_In_Memory						=			2,
	}

	public enum PartitionAlarmState
	{
		Not_Available							=			-1,
		Unknown									=			0x00,
		In_Alarm								=			1,
		No_Alarm								=			2,
		// Names of the newer SDK surface that the bridge calls.
		InAlarm = In_Alarm,
		NoAlarm = No_Alarm,
	}

	public enum PartitionAudibleBellState
	{
		Not_Available							=			-1,
		Unknown									=			0x00,
		/// <summary>
		/// Here the order is reversed: Stopped is 1 and sounding is 2.
		/// </summary>
		Stopped									=			1,
		Start_Or_In_Progress					=			2,
		// Names of the newer SDK surface that the bridge calls.
		Sounding = Start_Or_In_Progress,
	}

	/// <summary>
	/// OFF is 1, not 0, so a zero bell type means Unknown rather than silence.
	/// </summary>
	public enum PartitionAudibleBellType
	{
		Not_Available							=			-1,
		Unknown									=			0x00,
		OFF										=			1,
		ON_Steady								=			2,
		Pulse_Slow								=			3,
		Pulse_Fast								=			4,
		Temporal_Fire							=			5,
		Temporal_CO								=			6,
		Temporal_CO_Timeout						=			7,
	}

	public enum PartitionBlankState
	{
		Not_Available							=			-1,
		Unknown									=			0x00,
		Blank									=			1,
		Not_Blank								=			2,
	}

	public enum PartitionBusyState
	{
		Not_Available							=			-1,
		Unknown									=			0x00,
		Partition_Is_Busy						=			1,
		Partition_Is_Not_Busy					=			2,
		// Names of the newer SDK surface that the bridge calls.
		Busy = Partition_Is_Busy,
	}

	public enum PartitionBypassState
	{
		Not_Available							=			-1,
		Unknown									=			0x00,
		ZonesAreBypassed						=			1,
		No_ZonesBypassed						=			2,
		// Names of the newer SDK surface that the bridge calls.
		Bypassed = ZonesAreBypassed,
	}

	public enum PartitionEntryDelayState
	{
		Not_Available							=			-1,
		Unknown									=			0x00,
		Entry_Delay_Active						=			1,
		Entry_Delay_With_Urgency				=			2,
		Entry_Delay_With_Urgency_With_Alarms_In_Memory	=	3,
		/// <summary>
		/// The inactive state is 4, after the three active entry-delay variants, not 2 as in the
		/// two-state enums.
		/// </summary>
		No_Entry_Delay_Active					=			4,
	}

	public enum PartitionExitDelayState
	{
		Not_Available							=			-1,
		Unknown									=			0x00,
		Audible_Exit_Delay						=			1,
		Audible_Exit_Delay_With_Urgency			=			2,
		Infinite_Exit_Delay						=			3,
		Silent_Exit_Delay						=			4,
		Silent_Exit_Delay_With_Urgency			=			5,
		Audible_Exit_Delay_Restarted			=			6,
		Audible_Exit_Delay_With_Urgency_Restarted	=		7,
		Silent_Exit_Delay_Restarted				=			8,
		Silent_Exit_Delay_With_Urgency_Restarted	=		9,
		/// <summary>
		/// No exit delay is 10, after nine delay variants, and NotInDelay aliases it. Testing for
		/// no delay therefore means comparing with 10, not with 0 or 2.
		/// </summary>
		No_Exit_Delay_Is_Active					=			10,
		// Names of the newer SDK surface that the bridge calls.
		NotInDelay = No_Exit_Delay_Is_Active,
	}

	public enum PartitionQuickExitState
	{
		Not_Available							=			-1,
		Unknown									=			0x00,
		QuickExitStopped						=			1,
		QuickExitInProgress						=			2,
	}

	public enum PartitionReadyState
	{
		Not_Available							=			-1,
		Unknown									=			0x00,
		Ready									=			1,
		Not_Ready								=			2,
		// Names of the newer SDK surface that the bridge calls.
		NotReady = Not_Ready,
	}

	public enum PartitionTroubleState
	{
		Not_Available							=			-1,
		Unknown									=			0x00,
		TroublesPresent							=			1,
		No_TroublesPresent						=			2,
		// Names of the newer SDK surface that the bridge calls.
		TroublePresent = TroublesPresent,
		NoTroublePresent = No_TroublesPresent,
	}

	/// <summary>
	/// IPartition.ActivateFAP takes this enum. FiretType aliases Fire (1) and Medical aliases Aux
	/// (2), so Medical and Aux pass the same value.
	/// </summary>
	public enum FAPType
	{
		Not_Available							=			-1,
		Unknown									=			0x00,
		Fire									=			1,
		Aux										=			2,
		Panic									=			3,
		// Names of the newer SDK surface that the bridge calls.
		FiretType = Fire,
		Medical = Aux,
	}

	/// <summary>
	/// Disabled is 1 and Enabled is 2, the opposite order to the access-code attribute enums, where
	/// the enabled state is 1. On, Off and Pulsed alias 2, 1 and 3. WriteDoorChimeEnabledState
	/// takes this enum and IPartition.DoorChimeEnabled reports it.
	/// </summary>
	public enum DoorChimeEnabledState
	{
		Not_Available							=			-1,
		Unknown									=			0x00,
		Chime_Disabled							=			1,
		Chime_Enabled							=			2,
		Chime_Toggle							=			3,
		// Names of the newer SDK surface that the bridge calls.
		On = Chime_Enabled,
		Off = Chime_Disabled,
		Pulsed = Chime_Toggle,
	}

	/// <summary>
	/// Deactivate is 1, Activate is 2 and Toggle is 3. Enabled and Activate are both 2, and
	/// Disabled and Deactivate are both 1. PulseOutput 4 is new, and Pulse aliases it.
	/// ActivateCommandOutput takes one of these with an output number typed as byte, so the number
	/// ranges from 0 to 255.
	/// </summary>
	public enum CommandOutputState
	{
		Not_Available							=			-1,
		Unknown									=			0x00,
		Output_Deactivate						=			1,
		Output_Activate							=			2,
		Output_Toggle							=			3,
		// Names of the newer SDK surface that the bridge calls.
		Enabled = Output_Activate,
		Disabled = Output_Deactivate,
		Activate = Output_Activate,
		Deactivate = Output_Deactivate,
		PulseOutput = 4,
		Pulse = PulseOutput,
	}

	/// <summary>
	/// Standard, PreferVFY and FULL_KEYPAD_SIMULATION_WITH_KEY_PRESS_EVENT_QUEUING all equal
	/// Emulator (3), and SuppressMessages equals Monitor (2). IVirtualKeypad.Configure therefore
	/// receives only the values 1 to 3, whatever name the caller used.
	/// </summary>
	public enum VirtualKeypadMode
	{
		Not_Available							=			-1,
		Unknown									=			0,
		Disabled								=			1,
		Monitor									=			2,
		Emulator								=			3,
		// Names of the newer SDK surface that the bridge calls.
		Standard = Emulator,
		PreferVFY = Emulator,
		FULL_KEYPAD_SIMULATION_WITH_KEY_PRESS_EVENT_QUEUING = Emulator,
		SuppressMessages = Monitor,
	}

	/// <summary>
	/// Every alias equals Character_Matrix_16x2 (1), so this enum has a single value besides its
	/// sentinels. NumberOfSupportedVirtualKeypads and CreateVirtualKeypad receive 1 for any of
	/// these names.
	/// </summary>
	public enum VirtualKeypadType
	{
		Not_Available							=			-1,
		Unknown									=			0,
		Character_Matrix_16x2					=			1,
		// Names of the newer SDK surface that the bridge calls.
		LocalTouchpad = Character_Matrix_16x2,
		LCD_AddressableKeypad = Character_Matrix_16x2,
		COM_BUS_LRR_HARDWIRED = Character_Matrix_16x2,
		IP100 = Character_Matrix_16x2,
	}

	
	
	/// <summary>
	/// No_Fault is 1 and Fault is 2, the reverse of the condition-first order in the partition
	/// alarm enums. IVirtualZoneStatus exposes this enum through the settable Fault property.
	/// </summary>
	public enum VirtualZoneStatusFaultState
	{
		Not_Available							=			-1,
		Unknown									=			0x00,
		No_Fault								=			1,
		Fault									=			2,
	}
	/// <summary>
	/// The same layout applies here: No_AC_Trouble is 1 and AC_Trouble is 2.
	/// </summary>
	public enum VirtualZoneStatusACTroubleState
	{
		Not_Available							=			-1,
		Unknown									=			0x00,
		No_AC_Trouble							=			1,
		AC_Trouble								=			2,
	}



	/// <summary>
	/// IProgrammingDataContainer carries ProgrammingMode, ProgrammingState and ProgrammingSource
	/// together. The short aliases cover the values 1 to 5, and Zone_Enrollment (6) has none.
	/// </summary>
	public enum ProgrammingMode
	{
		Not_Available							=			-1,
		Unknown									=			0,
		InstallerProgramming					=			1,
		AccessCodeProgramming					=			2,
		UserFunctionProgramming					=			3,
		BypassProgramming						=			4,
		Device_Or_ModuleEnrollment				=			5,
		Zone_Enrollment							=			6,
		// Names of the newer SDK surface that the bridge calls.
		AccessCode = AccessCodeProgramming,
		Bypass = BypassProgramming,
		DeviceOrModule = Device_Or_ModuleEnrollment,
		Installer = InstallerProgramming,
		UserFunction = UserFunctionProgramming,
	}

	public enum ProgrammingState
	{
		Not_Available							=			-1,
		Unknown									=			0,
		/// <summary>
		/// Started aliases Begin (1) and Ended aliases End (2), so State compares equal to either
		/// spelling.
		/// </summary>
		Begin									=			1,
		End										=			2,
		// Names of the newer SDK surface that the bridge calls.
		Started = Begin,
		Ended = End,
	}

	public enum ProgrammingSource
	{
		Not_Available							=			-1,
		Unknown									=			0,
		/// <summary>
		/// KeypadDevice aliases Local_Site (1), and the three remote sources keep the values 2 to 4
		/// under both spellings.
		/// </summary>
		Local_Site								=			1,
		Remote_DLS								=			2,
		Remote_Connect24						=			3,
		Remote_Interactive						=			4,
		// Names of the newer SDK surface that the bridge calls.
		KeypadDevice = Local_Site,
		RemoteConnect = Remote_Connect24,
		RemoteDLS = Remote_DLS,
		RemoteInteractive = Remote_Interactive,
	}

	/// <summary>
	/// IPartitionStateData.PartitionBuzzer and IBuzzerDataContainer.BuzzerState both report this
	/// enum, and the container adds a Duration. Stop_Buzzer is 1, so 0 remains Unknown, and the
	/// patterns run contiguously up to Bus_Fault at 37.
	/// </summary>
	public enum PartitionBuzzerState
	{
		Not_Available							=			-1,
		Unknown									=			0x00,
		Stop_Buzzer								=			1,
		Trouble									=			2,
		Steady_Tone								=			3,
		Keypad_Ring_Back						=			4,
		Walk_Test								=			5,
		Error_Short								=			6,
		Error									=			7,
		Error_Long								=			8,
		Error_Double							=			9,
		Single_ACK								=			10,
		Short_ACK								=			11,
		ACK										=			12,
		Long_ACK								=			13,
		Double_ACK								=			14,
		Entry_Delay_Normal						=			15,
		Entry_Delay_Alarm						=			16,
		Entry_Delay_Warning						=			17,
		Entry_Delay_Alarm_Memory				=			18,
		Exit_Delay_Normal						=			19,
		Exit_Delay_Warning						=			20,
		Pendant_Test							=			21,
		Burglary_Alarm							=			22,
		Scheduled_Auto_Arming_PreAlert			=			23,
		No_Activity_Auto_Arming_PreAlert		=			24,
		Beep_Keypad_Via_DLS						=			25,
		Chime_Pattern_0							=			26,
		Chime_Pattern_1							=			27,
		Chime_Pattern_2							=			28,
		Chime_Pattern_3							=			29,
		Urgent_Notification						=			30,
		Urgent_Notification_With_Trouble		=			31,
		Exit_Delay_Normal_With_Alarm			=			32,
		Exit_Delay_Warning_With_Alarm			=			33,
		Exit_Delay_Stay_Arm						=			34,
		Exit_Delay_Stay_Alarm					=			35,
		Exit_Delay_Stay_PreAlert				=			36,
		Bus_Fault								=			37,
	}

	/// <summary>
	/// ILCDCursorDataContainer carries this enum with the cursor's horizontal and vertical
	/// position. Off is 1, so 0 is Unknown rather than a hidden cursor.
	/// </summary>
	public enum CursorType
	{
		Not_Available							=			-1,
		Unknown									=			0,
		Off										=			1,
		Normal									=			2,
		Block									=			3,
	}

	/// <summary>
	/// ILEDStatusDataContainer holds one LEDType together with one LEDCadence, so a light's state
	/// arrives as a type and cadence pair.
	/// </summary>
	public enum LEDType
	{
		Not_Available	= -1,
		Unknown			= 0,
		Ready			= 1,
		Armed			= 2,
		Memory			= 3,
		Bypass			= 4,
		Trouble			= 5,
		Program			= 6,
		Fire			= 7,
		Backlight		= 8,
		AC				= 9,
		LightBar		= 10,
		HomeButton		= 11,
	}

	public enum LEDCadence
	{
		Not_Available				= -1,
		Unknown						= 0,
		/// <summary>
		/// Off is 1 and On is 2, and the values 3 to 18 are the flashing, wink and mode patterns.
		/// </summary>
		Off							= 1,
		On							= 2,
		Flash						= 3,
		Flash_Slow					= 4,
		Flash_Medium				= 5,
		Flash_Fast					= 6,
		One_Wink					= 7,
		Double_Wink					= 8,
		Triple_Wink					= 9,
		Long_Wink					= 10,
		Long_Double_Wink			= 11,
		Long_Triple_Wink			= 12,
		Flash_Status_One			= 13,
		Flash_Status_Two			= 14,
		Flash_Status_Three			= 15,
		Armed_Sleep_Mode			= 16,
		Armed_Stop_Mode				= 17,
		System_Test					= 18,
	}

	/// <summary>
	/// Success is Common_Success, value 1, while 0 is Common_Unknown, unlike ResultCode, where Ok
	/// is 0. Error groups start on multiples of 0x400 from 0x1000, so masking with ~0x3FF gives a
	/// code's group. For example, 0x1c05 &amp; ~0x3FF is 0x1c00, the partition group, while the
	/// common codes from 1 to 6 mask to 0.
	/// </summary>
	public enum RequestResultCode
	{
		// General errors
		Common_Not_Available				= -1,
		Common_Unknown						= 0,
		Common_Success						= 1,
		Common_InvalidUserCredentials		= 2,
		Common_InvalidInstallerCredentials	= 3,
		Common_UserCredentialsRequired		= 4,
		Common_FunctionNotAvailable			= 5,
		Common_UnrecognizedResultCode		= 6,

		// Target specific errors
		Target_SystemIsLockedOut				= 0x1000,
		Target_PowerUpShuntInEffect				= 0x1001,
		Target_PanelIsNotResponsive				= 0x1002,
		Target_SystemIsBusy						= 0x1003,
		Target_NoActiveSession					= 0x1004,
		Target_WrongSessionId					= 0x1005,
		Target_InternalError					= 0x1006,
		Target_Timeout							= 0x1007,
		Target_RequestMissing					= 0x1008,
		Target_RequestError						= 0x1009,
		Target_ResponseMissing					= 0x100a,
		Target_ResponseError					= 0x100b,

		// SDK generic errors
		SDK_InternalError						= 0x1400,

		// AccessCode specific errors
		AccessCode_InvalidAccessCodeBeingProgrammed	= 0x1800,
		AccessCode_CodeDuplicated					= 0x1801,

		// Partition specific errors
		Partition_PartitionFailedToArm					= 0x1c00,
		Partition_InvalidArmingMode						= 0x1c01,
		Partition_WalkTestActive						= 0x1c02,
		Partition_SomeOrAllPartitionsFailedToArm		= 0x1c03,
		Partition_PartitionIsBusy						= 0x1c04,
		Partition_PartitionFailedToDisarm				= 0x1c05,
		Partition_SomeOrAllPartitionsFailedToDisarm		= 0x1c06,
		Partition_InvalidFAPType						= 0x1c07,
		Partition_FAPRequestDenied						= 0x1c08,
		Partition_CannotChangeDoorChimeStatus			= 0x1c09,
		Partition_InvalidDoorChimeEnabledState			= 0x1c0a,
		Partition_CommandOutputNotDefined				= 0x1c0b,
		Partition_InvalidCommandOutputNumber			= 0x1c0c,
		Partition_InvalidCommandOutputState				= 0x1c0d,

		// System errors
		System_IncorrectTime					= 0x2000,

		// VirtualZoneStatus errors
		VirtualZoneStatus_SystemIsBusy			= 0x2400,

		// Zone errors
		Zone_ZoneCannotBeBypassed				= 0x2800,
		Zone_InvalidBypassState					= 0x2801,

		// VirtualKeypad errors
		VirtualKeypad_NotSupported									= 0x2c00,
		VirtualKeypad_InvalidKeypadNumber							= 0x2c01,
		VirtualKeypad_InvalidKeypadMode								= 0x2c02,
		VirtualKeypad_AlreadyActiveOnAnotherSession					= 0x2c03,
		VirtualKeypad_MaximumSupportedKeypadsActive					= 0x2c04,
		// Names of the newer SDK surface that the bridge calls.
		Ok = Common_Success,
		Request_Ok = Common_Success,
		ResultCode_Success = Common_Success,
	}

	/// <summary>
	/// A general notification names its category and type separately and passes its payload as
	/// IDataContainer. A handler therefore tests the container with 'is' or 'as' before reading
	/// members of a specific interface such as ILCDUpdateDataContainer.
	/// </summary>
	public delegate void		SecurityGeneralNotificationEventHandler		( ISecurityBase ptrSender, SecurityEventCategory flgEventCategory, SecurityEventType flgEventType, IDataContainer clsDataContainer );
	/// <summary>
	/// A data update passes a container together with an array of SecurityDataSelector values. The
	/// Ext handler below takes the same first three arguments and adds an auxiliary container.
	/// </summary>
	public delegate void		SecurityDataUpdateNotificationEventHandler	( ISecurityBase ptrSender, IDataContainer clsDataContainer, SecurityDataSelector[] tblDataSelectors );
	/// <summary>
	/// The newer surface's data update: clsAuxDataContainer carries what goes with the change, such as the
	/// ITextString naming the user who armed a partition.
	/// </summary>
	public delegate void		SecurityDataUpdateNotificationExtEventHandler	( ISecurityBase ptrSender, IDataContainer clsDataContainer, SecurityDataSelector[] tblDataSelectors, IDataContainer clsAuxDataContainer );

	/// <summary>
	/// Each restore code is its alarm code plus 0x8000: Fire_Alarm 0x04 becomes Fire_Alarm_Restore
	/// 0x8004, and General_Alarm 0x0100 becomes 0x8100. A test of (value &amp; 0x8000) must exclude
	/// Not_Available first, because -1 has every bit set. Unknown 0 has no restore counterpart.
	/// </summary>
	public enum AlarmType
	{
		Not_Available										= -1,

		Unknown												= 0x00,
		Unknown_Alarm										= 0x01,
		Burglary_Alarm										= 0x02,
		Alarm_24HR_Supervisory								= 0x03,
		Fire_Alarm											= 0x04,
		Fire_Supervisory_Alarm								= 0x05,
		CO_Alarm											= 0x06,
		Gas_Alarm											= 0x07,
		High_Temperature_Alarm								= 0x08,
		Low_Temperature_Alarm								= 0x09,
		Medical_Alarm										= 0x0a,
		Panic_Alarm											= 0x0b,
		Waterflow_Alarm										= 0x0c,
		Water_Leakage_Alarm									= 0x0d,
		Pendant_Alarm										= 0x0e,
		Tamper_Alarm										= 0x0f,
		RF_Jam_Alarm										= 0x10,
		Hardware_Fault_Alarm								= 0x11,
		Duress_Alarm										= 0x12,
		Personal_Emergency_Alarm							= 0x13,
		Holdup_Alarm										= 0x14,
		Sprinkler_Alarm										= 0x15,
		Quick_Bypass_Alarm									= 0x16,
		Burglary_Alarm_Not_Verified							= 0x17,
		Holdup_Alarm_Not_Verified							= 0x18,
		High_Temperature_Warning							= 0x19,
		Low_Temperature_Warning								= 0x1a,
		General_Alarm										= 0x0100,

		Unknown_Alarm_Restore								= 0x8001,
		Burglary_Alarm_Restore								= 0x8002,
		Alarm_24HR_Supervisory_Restore						= 0x8003,
		Fire_Alarm_Restore									= 0x8004,
		Fire_Supervisory_Alarm_Restore						= 0x8005,
		CO_Alarm_Restore									= 0x8006,
		Gas_Alarm_Restore									= 0x8007,
		High_Temperature_Alarm_Restore						= 0x8008,
		Low_Temperature_Alarm_Restore						= 0x8009,
		Medical_Alarm_Restore								= 0x800a,
		Panic_Alarm_Restore									= 0x800b,
		Waterflow_Alarm_Restore								= 0x800c,
		Water_Leakage_Alarm_Restore							= 0x800d,
		Pendant_Alarm_Restore								= 0x800e,
		Tamper_Alarm_Restore								= 0x800f,
		RF_Jam_Alarm_Restore								= 0x8010,
		Hardware_Fault_Alarm_Restore						= 0x8011,
		Duress_Alarm_Restore								= 0x8012,
		Personal_Emergency_Alarm_Restore					= 0x8013,
		Holdup_Alarm_Restore								= 0x8014,
		Sprinkler_Alarm_Restore								= 0x8015,
		Quick_Bypass_Alarm_Restore							= 0x8016,
		Burglary_Alarm_Not_Verified_Restore					= 0x8017,
		Holdup_Alarm_Not_Verified_Restore					= 0x8018,
		High_Temperature_Warning_Restore					= 0x8019,
		Low_Temperature_Warning_Restore						= 0x801a,
		General_Alarm_Restore								= 0x8100,
		
	}

	/// <summary>
	/// Configure takes a partition and a mode, matching the Partition and Mode properties. KeyPress
	/// takes one VirtualKeypadKey, which can be either a Short or a Long key.
	/// </summary>
	public interface IVirtualKeypad : IComponent
	{
		uint																	SystemIndex							{ get; }
		uint																	Partition							{ get; }
		VirtualKeypadMode														Mode								{ get; }
		VirtualKeypadType														Type								{ get; }
		uint																	Width								{ get; }
		uint																	Height								{ get; }
		IRequestResult															Configure							( uint numPartition, VirtualKeypadMode flgMode );
		IRequestResult															KeyPress							( VirtualKeypadKey flgKey );
	}
	
	/// <summary>
	/// The counting and creating methods return their data through out parameters beside an
	/// IRequestResult, whose ReadWriteResultCode says whether the call succeeded.
	/// DeleteVirtualKeypad takes a system index of the same kind as IVirtualKeypad.SystemIndex.
	/// </summary>
	public interface IVirtualKeypadManager : IComponent
	{
		IRequestResult															Refresh								( IAccessCredentials clsCredentials );

		IVirtualKeypad[]														VirtualKeypads						{ get; }

		IRequestResult															NumberOfSupportedVirtualKeypads		( VirtualKeypadType flgType, out uint numCount ); 
		IRequestResult															CreateVirtualKeypad					( VirtualKeypadType flgType, out IVirtualKeypad clsVirtualKeypad );
		IRequestResult															DeleteVirtualKeypad					( uint numSystemIndex );
	}

    /// <summary>
    /// Value and Label are read-only here, and changes go through WriteAccessCodeLabel and
    /// WriteAccessCodeValue. Each of those methods takes credentials and returns an IRequestResult.
    /// AccessCodeLength is reported separately from the Value string.
    /// </summary>
    public interface IAccessCode : IDataContainer
    {
		IRequestResult 															Refresh								( IAccessCredentials clsCredentials );

        string                                                                 Value								{ get; }
        string                                                                 Label								{ get; }
        uint                                                                   SystemIndex							{ get; }
		uint																     AccessCodeLength					{ get; }		   
		IAccessCodeAttributes													 Attributes							{ get; }

		IRequestResult 															WriteAccessCodeLabel				( IAccessCredentials clsCredentials, string strAccessCodeLabel );
		IRequestResult 															WriteAccessCodeValue				( IAccessCredentials clsCredentials, string strAccessCodeValue );

	}

	public interface IAccessCodeAttributes : IComponent
	{
		uint																	SystemIndex							{ get; }
		IRequestResult															Refresh								( IAccessCredentials clsCredentials );
		IRequestResult															WriteAccessCodeAttributes			( IAccessCredentials clsCredentials );

		AccessCodeAttributesCanBypassZoneState									CanBypassZone						{ get; set; }
		AccessCodeAttributesRemoteAccessState									RemoteAccessEnabled					{ get; set; }
		AccessCodeAttributesOneTimeUseState										OneTimeUse							{ get; set; } 
		AccessCodeAttributesBellSquawkState										BellSquawk							{ get; set; }
		AccessCodeAttributesSupervisorState										Supervisor							{ get; set; }
		AccessCodeAttributesDuressCodeState										DuressCode							{ get; set; }
	}

	public interface IAccessCodeManager : IComponent 
	{
		/// <summary>
		/// Refresh takes credentials, as it does on each manager in this file.
		/// </summary>
		IRequestResult															Refresh								( IAccessCredentials clsCredentials );
		IAccessCode[]															AccessCodes							{ get; }
	}

	/// <summary>
	/// Besides the code and description, GetExtendedData hands back two byte buffers through out
	/// parameters, named for the data sent and the data received.
	/// </summary>
	public interface IRequestResult : IComponent
	{
		RequestResultCode														ReadWriteResultCode					{ get; }
		string																	ResultDescription					{ get; }
		void																	GetExtendedData						( out byte[] bufDataSent, out byte[] bufDataReceived );
	}

	/// <summary>
	/// Protocol tells which protocol the ITV2_-prefixed method belongs to, and
	/// ISecurityBase.SpecificFunctions exposes this interface.
	/// </summary>
	public interface ISpecificFunctions : IComponent
	{
		ProtocolType															Protocol							{ get; }

		IRequestResult 															ITV2_ChangeIntegrationAccessCode	( string strCurrentAccessCode, string strNewAccessCode, string strNewSessionLabel );
	}

	/// <summary>
	/// CredentialsType has no setter, while both the byte form and the string form can be set.
	/// </summary>
	public interface IAccessCredentials : IComponent
	{
		AccessCredentialsType													CredentialsType						{ get; }
		byte[]																	CredentialsBytes					{ get; set; }
		string																	CredentialsString					{ get; set; }
	}

	public interface IPartitionManager : IComponent
	{
		IRequestResult 															Refresh								( IAccessCredentials clsCredentials );
		IPartition[]															Partitions							{ get; }
	}

	/// <summary>
	/// Each partition carries its own state data, zone manager and access-code manager. Arming,
	/// disarming, trouble silencing, door chime and command-output calls take credentials, while
	/// WritePartitionLabel and ActivateFAP take none.
	/// </summary>
	public interface IPartition : IDataContainer
	{
		IRequestResult 															Refresh								( IAccessCredentials clsCredentials );
		string																	Label								{ get; }
		/// <summary>
		/// MarshalAs(UnmanagedType.U1) makes interop marshal the bool as a single byte instead of
		/// the default four-byte Win32 BOOL. The same attribute appears on WriteZoneBypass and
		/// TroublePresent.
		/// </summary>
		bool																	Enabled								{ [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] get; }
		uint																	SystemIndex							{ get; }
		IPartitionStateData														PartitionStateData					{ get; }
		IZoneManager															ZoneManager							{ get; }
		IAccessCodeManager														AccessCodeManager					{ get; }

		IRequestResult 															WritePartitionLabel					( string strLabel );
		IRequestResult 															ArmPartitionWithAccessCredentials	( IAccessCredentials clsCredentials, PartitionArmedState flgPartitionArmingMode );		
		IRequestResult 															DisarmPartitionWithAccessCredentials( IAccessCredentials clsCredentials );
		IRequestResult 															SilenceTroubleBeepsForThisPartition	( IAccessCredentials clsCredentials );
		IRequestResult 															ActivateFAP							( FAPType flgFAPType );
		DoorChimeEnabledState													DoorChimeEnabled					{ get; }
		IRequestResult 															WriteDoorChimeEnabledState			( IAccessCredentials clsCredentials, DoorChimeEnabledState flgDoorChimeEnabledState );
		IRequestResult 															ActivateCommandOutput				( IAccessCredentials clsCredentials, byte numOutputNumber, CommandOutputState flgCommandOutputState );
		AlarmType[]																AlarmTypes							{ get; }
    }

    public interface IPartitionStateData : IComponent
    {
		/// <summary>
		/// Apart from Refresh, every member is a read-only property typed with one of the partition
		/// state enums above.
		/// </summary>
		IRequestResult															Refresh								( IAccessCredentials clsCredentials );
        /// <summary>
        /// PartitionBuzzer uses the same PartitionBuzzerState that IBuzzerDataContainer.BuzzerState
        /// reports.
        /// </summary>
        PartitionBuzzerState                  PartitionBuzzer						{ get; }
		PartitionQuickExitState               PartitionQuickExit					{ get; }
        PartitionReadyState                   PartitionReady						{ get; }
        PartitionArmedState                   PartitionArmed						{ get; }
        PartitionBlankState                   PartitionBlank						{ get; }
        PartitionTroubleState                 PartitionTrouble						{ get; }
        PartitionExitDelayState               PartitionExitDelay					{ get; }
        PartitionEntryDelayState              PartitionEntryDelay					{ get; }
        PartitionBypassState                  PartitionBypass						{ get; }
        PartitionAlarmState                   PartitionAlarm						{ get; }
        PartitionAlarmMemoryState             PartitionAlarmMemory					{ get; }
        PartitionBusyState                    PartitionBusy							{ get; }
        PartitionAudibleBellState             PartitionAudibleBellState				{ get; }
		PartitionAudibleBellType              PartitionAudibleBellType				{ get; }
    }

	public interface IZoneManager : IComponent
	{
		IRequestResult 															Refresh								( IAccessCredentials clsCredentials );
		IZone[]																	Zones								{ get; }
	}

    /// <summary>
    /// Zone state comes as separate enum properties, plus MaskedState as a plain bool and Type as a
    /// raw uint. WriteZoneLabel needs no credentials, while WriteZoneBypass does.
    /// </summary>
    public interface IZone : IDataContainer
    {
		IRequestResult 															Refresh								( IAccessCredentials clsCredentials );

		string                                                                  Label								{ get; }
        uint                                                                    SystemIndex							{ get; }
        ZoneAlarmInMemoryState                                                  AlarmInMemoryState					{ get; }
        ZoneAlarmState                                                          AlarmState							{ get; }
        ZoneBypassState                                                         BypassState							{ get; }
        ZoneOpenCloseState                                                      OpenCloseState						{ get; }
        ZoneTamperState                                                         TamperState							{ get; }
        ZoneLowSensitivityState                                                 LowSensitivityState					{ get; }
        ZoneDelinquencyState                                                    DelinquencyState					{ get; }
        ZoneLowBatteryState                                                     LowBatteryState						{ get; }
        ZoneFaultState                                                          FaultState							{ get; }
        IZoneAttributes                                                         Attributes							{ get; }
        bool                                                                    MaskedState							{ get; }
        uint                                                                    Type								{ get; }

		IRequestResult 															WriteZoneLabel						( string strZoneLabel );
		IRequestResult 															WriteZoneBypass						( IAccessCredentials clsCredentials, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool flgBypass );
		AlarmType[]																AlarmTypes							{ get; }
	}

	/// <summary>
	/// As in IAccessCodeAttributes, the settable ChimeFunction and BypassEnable sit beside a
	/// WriteZoneAttributes call that takes credentials.
	/// </summary>
	public interface IZoneAttributes : IComponent
	{
		uint																	SystemIndex							{ get; }
		IRequestResult															Refresh								( IAccessCredentials clsCredentials );
		IRequestResult 															WriteZoneAttributes					( IAccessCredentials clsCredentials );

		ZoneAttributesChimeFunctionState										ChimeFunction						{ get; set; }
		ZoneAttributesBypassEnableState											BypassEnable						{ get; set; }
	}

	public interface IVirtualZoneManager : IComponent
	{
		IRequestResult															Refresh								( IAccessCredentials clsCredentials );
		IVirtualZone[]															VirtualZones						{ get; }
	}

    /// <summary>
    /// Each of these payload interfaces extends IDataContainer, so it can arrive as the
    /// clsDataContainer argument of a notification handler.
    /// </summary>
    public interface IProgrammingDataContainer					: IDataContainer
    {
		ProgrammingMode															Mode								{ get; }
		ProgrammingState														State								{ get; }
		ProgrammingSource														Source								{ get; }
    }
    
    public interface IBuzzerDataContainer						: IDataContainer
    {
		uint																	Partition							{ get; }
		PartitionBuzzerState													BuzzerState							{ get; }
		uint																	Duration							{ get; }
    }

    public interface IKeyPressedDataContainer					: IDataContainer
    {
		uint																	SystemIndex							{ get; }
		uint																	Partition							{ get; }
		VirtualKeypadKey														KeyPressed							{ get; }
    }

    public interface ILCDUpdateDataContainer					: IDataContainer
    {
		uint																	SystemIndex							{ get; }
		uint																	Partition							{ get; }
		TextAttribute[]															Attributes							{ get; }
		uint																	HorizontalPosition					{ get; }
		uint																	VerticalPosition					{ get; }
		string																	TextString							{ get; }
    }

    public interface ILCDCursorDataContainer					: IDataContainer
    {
		uint																	SystemIndex							{ get; }
		uint																	Partition							{ get; }
		uint																	HorizontalPosition					{ get; }
		uint																	VerticalPosition					{ get; }
		CursorType																CursorType							{ get; }
    }

    public interface ILEDStatusDataContainer					: IDataContainer
    {
		uint																	SystemIndex							{ get; }
		uint																	Partition							{ get; }
		LEDType																	Type								{ get; }
		LEDCadence																Cadence								{ get; }
    }

	/// <summary>
	/// PartitionManager leads to partitions and their zones and access codes. SystemManager leads
	/// to virtual zones, virtual keypads, time and date, and access-code assignments. Tag is an
	/// object slot for the caller's own use.
	/// </summary>
	public interface ISecurityBase : IComponent
    {
       event					SecurityGeneralNotificationEventHandler			GeneralNotificationEvent;
       event					SecurityDataUpdateNotificationEventHandler	DataUpdateNotificationEvent;
       /// <summary>
       /// Handlers subscribe to this event and to DataUpdateNotificationEvent separately, because
       /// each event has its own delegate type.
       /// </summary>
       event					SecurityDataUpdateNotificationExtEventHandler	DataUpdateNotificationExtEvent;

        ProtocolType															Protocol							{ get; }
        IPartitionManager														PartitionManager					{ get; }
        ISystemManager															SystemManager						{ get; }
       
       /// <summary>
       /// InstallerCredentials is settable here, whereas the Refresh and Write methods take their
       /// credentials as an argument on each call.
       /// </summary>
       IAccessCredentials														InstallerCredentials				{ get; set; }

		ISpecificFunctions														SpecificFunctions					{ get; }

        object																	Tag									{ get; set; }

        /// <summary>
        /// Channels are added and removed one at a time, and Channels returns them as an array.
        /// </summary>
        void																	AddChannel							( IChannel clsChannel );
        void																	RemoveChannel						( IChannel clsChannel );
        IChannel[]																Channels							{ get; }
		void																	ProcessState						();
    }

    public interface ISystemManager: IDataContainer
    {
		IRequestResult															Refresh								( IAccessCredentials clsCredentials );
		/// <summary>
		/// Time and date are exchanged as a string, read through an out parameter and written as an
		/// argument.
		/// </summary>
		IRequestResult															ReadSystemTimeDate					( IAccessCredentials clsCredentials, out string strTimeDate );
		IRequestResult															WriteSystemTimeDate					( IAccessCredentials clsCredentials, string strTimeDate );


		bool																	TroublePresent						{ [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] get; }
		IVirtualZoneManager														VirtualZoneManager					{ get; }
		IVirtualKeypadManager													VirtualKeypadManager				{ get; }
		/// <summary>
		/// Partition assignments are read as an array of partition system indexes through an out
		/// parameter. They are added or removed by passing such an array along with the access
		/// code's system index.
		/// </summary>
		IRequestResult															ReadAccessCodePartitionAssignments	( IAccessCredentials clsCredentials , uint numAccessCodeSystemIndex, out uint[] tblPartitionAssignments );
		IRequestResult															AddAccessCodeToPartitions			( IAccessCredentials clsCredentials , uint numAccessCodeSystemIndex, uint[] tblPartitionSystemIndexes );
		IRequestResult															RemoveAccessCodeFromPartitions		( IAccessCredentials clsCredentials , uint numAccessCodeSystemIndex, uint[] tblPartitionSystemIndexes );
		AlarmType[]																AlarmTypes							{ get; }
	}

	public interface IVirtualZone : IDataContainer
	{
		IRequestResult															Refresh								( IAccessCredentials clsCredentials );

		uint																	SystemIndex							{ get; }
		uint																	ZoneNumber							{ get; }
		IVirtualZoneStatus														ZoneStatus							{ get; }
	}

	public interface IVirtualZoneStatus : IComponent
	{
		IRequestResult															Refresh								( IAccessCredentials clsCredentials );
		/// <summary>
		/// WriteVirtualZoneStatus takes no arguments at all, while Refresh takes credentials.
		/// </summary>
		IRequestResult 															WriteVirtualZoneStatus				();

		VirtualZoneStatusOpenState												Open			{ get; set; }
		VirtualZoneStatusTamperState											Tamper			{ get; set; }
		VirtualZoneStatusFaultState												Fault			{ get; set; }
		VirtualZoneStatusLowBatteryState										LowBattery		{ get; set; }
		VirtualZoneStatusACTroubleState											ACTrouble		{ get; set; }
	}

	// Containers of the newer surface that general notifications carry.
	public enum AssignmentType
	{
		/// <summary>
		/// AssignmentType has no Not_Available member, unlike AssignmentState, so its lowest value
		/// is Unknown 0.
		/// </summary>
		Unknown									=			0,
		Partition								=			1,
		Zone									=			2,
		VirtualZone								=			3,
	}

	public enum AssignmentState
	{
		Not_Available							=			-1,
		Unknown									=			0,
		Assigned								=			1,
		Unassigned								=			2,
	}

	public interface ITextString : IDataContainer
	{
		string																	Text								{ get; }
	}

	/// <summary>
	/// IAssignment carries a partition number, a zone number and a virtual-zone number whatever its
	/// Type. Like ITrouble, it does not extend IDataContainer; only the list interfaces that hold
	/// them do.
	/// </summary>
	public interface IAssignment
	{
		AssignmentType															Type								{ get; }
		AssignmentState															State								{ get; }
		uint																	PartitionNumber						{ get; }
		uint																	ZoneNumber							{ get; }
		uint																	VirtualZoneNumber					{ get; }
	}

	public interface IAssignmentList : IDataContainer
	{
		IAssignment[]															Assignments							{ get; }
	}

	public interface ITrouble
	{
		/// <summary>
		/// Every trouble field is a raw uint with no enum attached.
		/// </summary>
		uint																	DeviceModuleType					{ get; }
		uint																	TroubleType							{ get; }
		uint																	DeviceModuleNumber					{ get; }
		uint																	TroubleStatus						{ get; }
	}

	public interface ITroubleList : IDataContainer
	{
		ITrouble[]																Troubles							{ get; }
	}

	public interface IEventBufferEntryDataContainer : IDataContainer
	{
		uint																	Partition							{ get; }
		/// <summary>
		/// EventType and EventCode are plain uints, not SecurityEventType values.
		/// </summary>
		uint																	EventType							{ get; }
		uint																	EventCode							{ get; }
	}

	public interface IDataBuffer : IDataContainer
	{
		byte[]																	Data								{ get; }
	}
}
