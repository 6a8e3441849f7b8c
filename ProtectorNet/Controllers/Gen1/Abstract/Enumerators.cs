/*
 * Names the numeric codes for reboot causes, Wi‑Fi and TCP settings, schedule modes, reader state
 * and behaviour, relay overrides, reader-triggered special actions and temporary-user commands.
 * Each enum fixes its underlying type, so every value must fit in that byte or int. Members with a
 * Description attribute carry their display text. The two schedule-mode enums also carry three
 * MappedToColor strings per member. Most values are written out, so members can be moved without
 * renumbering; ReaderSamplingMode and ReaderBehaviorOverrides are numbered implicitly, so
 * inserting or moving a member there shifts every later value.
 */
using ProtectorNet.CommonActors;
using System.ComponentModel;

// This file contains enums that are commonly used and are not in a specific enum file that follows the 'EnumName.cs' structure

namespace ProtectorNet.Controllers.Gen1.Abstract
{
    #region Panel Specific

    /// <summary>
    /// Values come in three runs with gaps between them: 0–3 for causes named after the panel
    /// itself, 10–12 for Server causes and 20–22 for HTTPServer causes; bytes 4–9, 13–19 and above
    /// 22 have no member.
    /// </summary>
    public enum RebootType : byte
    {
        LCDFlashErased = 0,
        AutoRebootLostServerConnection = 1,
        PowerTooLow = 2,
        PowerTooHigh = 3,
        ServerReboot = 10,
        ServerGotoUpdate = 11,
        ServerUpdateWithOtherAppLiveUpdate = 12,
        HTTPServerRestart = 20,
        HTTPServerGotoUpdate = 21,
        HTTPServerRestartWithOtherApp = 22,
    };

    #endregion Panel Specific

    #region Wifi

    /// <summary>
    /// The Description texts are the labels for the choices, and the first three labels carry a
    /// warning against using them; the numbers 0–5 are written out, so the labels can change
    /// without touching them.
    /// </summary>
    public enum WifiSecurityType : int
    {
        [Description("No Encyption (Not Reccomended)")]
        None = 0,
        [Description("WEP-40 (Not Reccomended)")]
        WEP40 = 1,
        [Description("WEP-104 (Not Reccomended)")]
        WEP104 = 2,
        [Description("WPA")]
        WPA = 3,
        [Description("WPA2 Personal")]
        WPA2Personal = 4,
        [Description("WPA 1/2 Automatic")]
        WPAAuto = 5,
    }

    public enum WifiNetworkType : int
    {
        Infrastructure = 0,
        Adhoc = 1,
    }

    #endregion Wifi

    #region Schedule Mode

    /// <summary>
    /// Value 0 here and in UnmanagedDoorTimeZoneMode carries the identical first colour triple, and
    /// value 1 in both the identical second triple, so not-allowed matches locked and allowed
    /// matches unlocked.
    /// </summary>
    public enum UserTimeZoneMode : int
    {
        [MappedToColor("#ab0000", "#EE0000", "#FFF")]
        [Description("Not Allowed")]
        NotAllowed = 0,

        [MappedToColor("#0e7b00", "#1AC800", "#FFF")]
        [Description("Allowed")]
        Allowed = 1,

        ALLOW_ACCESS = Allowed, DENY_ACCESS = NotAllowed,
    }

    /// <summary>
    /// 0 means locked and 1 unlocked, the same 0/1 split as not-allowed/allowed above; the labels
    /// use the verbs "Lock" and "Unlock" rather than the member names.
    /// </summary>
    public enum UnmanagedDoorTimeZoneMode : int
    {
        [MappedToColor("#ab0000", "#EE0000", "#FFF")]
        [Description("Lock")]
        Locked = 0,

        [MappedToColor("#0e7b00", "#1AC800", "#FFF")]
        [Description("Unlock")]
        Unlocked = 1,
    }

    #endregion Schedule Mode

    #region Device Specific

    public enum PanelRunMode : int
    {
        Regular = 0,
        Debug = 1,
    }

    public enum ReaderData : byte
    {
        NotEncrypted = 0,
        NotEncryptedKeypad = 1,
    }

    /// <summary>
    /// Only the two byte values 0 and 80 are named; any other byte cast to this type compiles but
    /// matches neither member.
    /// </summary>
    public enum PanelAllowedCardFormats : byte
    {
        CyvonixOnly = 0,
        AllFormats = 80,
    }

    /// <summary>
    /// Slots 0–7 name the eight reader positions and 8 marks no reader, so a real position is any
    /// value below 8, for example Reader_5 = 5.
    /// </summary>
    public enum ReaderLocation : byte
    {
        Reader_0 = 0,
        Reader_1 = 1,
        Reader_2 = 2,
        Reader_3 = 3,
        Reader_4 = 4,
        Reader_5 = 5,
        Reader_6 = 6,
        Reader_7 = 7,
        Reader_None = 8,
    };

    public enum ReaderLocationType : int
    {
        Inside = 0,
        Outside = 1,
    };

    /// <summary>
    /// 0 means no link, so a zero-initialised field reads as Reader_Linked_None; 1 and 2 split a
    /// door's outside and inside readers.
    /// </summary>
    public enum ReaderLinkedDevice : byte
    {
        Reader_Linked_None = 0,
        Reader_Linked_Door_Outside = 1,
        Reader_Linked_Door_Inside = 2,
        Reader_Linked_Elevator = 3,
        Reader_Linked_StandAlone = 4,
    };

    /// <summary>
    /// Unknown is 0, so a status that was never set reads as Unknown rather than Normal; Normal is
    /// 3, not 0.
    /// </summary>
    public enum SystemPowerStatus : byte
    {
        Unknown = 0,
        TooLow = 1,
        TooHigh = 2,
        Normal = 3
    };

    /// <summary>
    /// 1 and 2 are the working modes and 3 to 5 are failure states; 4 and 5 record that the reader
    /// answered in the other mode from the one expected.
    /// </summary>
    public enum ReaderConnection : int
    {
        NoConnection = 0,
        NormalMode = 1,
        SecureMode = 2,
        SecureLoginFail = 3,
        NormalExpectedButSecure = 4,
        SecureExpectedButNormal = 5,
    };

    public enum ReaderTamper : int
    {
        Normal = 0,
        Tampered = 1,
    }

    /// <summary>
    /// Native OSDP Timing Options Available in Software 3.26+
    /// </summary>
    public enum ReaderSamplingMode : int
    { 
        [Description("Default")]
        Default = 0,
        /// <summary>
        /// Mode1 to Mode3 take the implicit values 1, 2 and 3 after Default = 0.
        /// </summary>
        [Description("Mode 1")]
        Mode1,
        [Description("Mode 2")]
        Mode2,
        [Description("Mode 3")]
        Mode3
    }

    /// <summary>
    /// No values are written, so members count up from 0 in order: ReaderOutputSetLedOneBlinkShort
    /// is 0 and ReaderOutputTripleSwipeDoneSignal2 is 9. The Description texts do not follow the
    /// names; for example ReaderOutputTripleSwipeReadySignal (7) is labelled "Double Beep".
    /// </summary>
    public enum ReaderBehaviorOverrides : int
    {
        [Description("Short Blink")]
        ReaderOutputSetLedOneBlinkShort,
        [Description("Blink")]
        ReaderOutputSetLedOneBlink,
        [Description("Turn Off LED")]
        ReaderOutputLedTurnOff,

        [Description("Buzzer On")]
        ReaderOutputBuzzerTurnOn,
        [Description("Buzzer Off")]
        ReaderOutputBuzzerTurnOff,

        [Description("Slow Beep")]
        ReaderOutputStartEndlessBeepingSlow,
        [Description("Fast Beep")]
        ReaderOutputStartEndlessBeeppingFast,

        [Description("Double Beep")]
        ReaderOutputTripleSwipeReadySignal,
        [Description("Triple Beep")]
        ReaderOutputTripleSwipeDoneSignal,
        [Description("Long Beep")]
        ReaderOutputTripleSwipeDoneSignal2,

        [Description("None")]
        None,
        [Description("Local Unlock")]
        LocalUnlock,
        [Description("Remote Unlock")]
        RemoteUnlock,
        [Description("Local Unlock Without LED")]
        LocalUnlockWithoutLED,
        [Description("Remote Unlock Without LED")]
        RemoteUnlockWithoutLED,
        [Description("Local Lock")]
        LocalLock,
        [Description("LEDs Ready To Arm")]
        LEDsReadyToArm,
        [Description("Remote Lock")]
        RemoteLock,
    }

    /// <summary>
    /// Static is 0, so a default value means a fixed address rather than DHCP.
    /// </summary>
    public enum TCPConnectionMode : int
    {
        [Description("Static IP")]
        Static = 0,
        [Description("Automatic (DHCP)")]
        DHCP = 1,
    }

    /// <summary>
    /// Automatic is 0, so an unset byte reads as Automatic; 1 and 2 choose an IP address or a host
    /// name.
    /// </summary>
    public enum ServerConnectWithMode : byte
    {
        Automatic = 0,
        IPAddress = 1,
        HostName = 2,
    }
    #endregion Device Specific

    #region Relay
    /// <summary>
    /// Relay Types
    /// </summary>
    public enum RelayOverrideType : byte
    {
        Deactivate = 0,
        Activate = 1,
        ResumeLastState = 2,
        ResumeLastSchedule = 3,
        Toggle = 4,
    };
    #endregion Relay

    #region Reader Commands

    /// <summary>
    /// Values up to Reader6Enabled each set a single bit, so they can be OR-ed into one byte:
    /// Reader1Enabled | Reader3Enabled = 1 | 4 = 5. AllDisabled clears every bit and AllEnabled
    /// (0xFF) sets all eight. No [Flags] attribute is applied, so ToString on the combined value 5
    /// prints the number, not member names.
    /// </summary>
    public enum ReaderPortEnableModes : byte
    {
        AllDisabled = 0,
        Reader1Enabled = 1,
        Reader2Enabled = 2,
        Reader3Enabled = 4,
        Reader4Enabled = 8,
        Reader5Enabled = 0x10,
        Reader6Enabled = 0x20,
        Reader7Enabled = 0x40,
        Reader8Enabled = 0x80,
        AllEnabled = 0xFF,
    };

    #endregion Reader Commands

    #region Reader Actions

    /// <summary>
    /// Enumerator that contains special actions that are assigned on the Software to Reader
    /// </summary>
    public enum ReaderSpecialActionCode : int
    {
        //
        // Digital Out
        //

        Relay_on_Aux_Out0 = 1,
        /// <summary>
        /// Relay actions sit in banks 16 apart, one slot per aux output N from 0 to 7: on is 1+N,
        /// off 17+N, toggle 33+N, pulse 49+N and pulse2 65+N. For example Relay_off_Aux_Out3 = 17 +
        /// 3 = 20, and 9–16 fall between the on and off banks with no member.
        /// </summary>
        Relay_on_Aux_Out1 = 2,
        Relay_on_Aux_Out2 = 3,
        Relay_on_Aux_Out3 = 4,
        Relay_on_Aux_Out4 = 5,
        Relay_on_Aux_Out5 = 6,
        Relay_on_Aux_Out6 = 7,
        Relay_on_Aux_Out7 = 8,

        Relay_off_Aux_Out0 = 17,
        Relay_off_Aux_Out1 = 18,
        Relay_off_Aux_Out2 = 19,
        Relay_off_Aux_Out3 = 20,
        Relay_off_Aux_Out4 = 21,
        Relay_off_Aux_Out5 = 22,
        Relay_off_Aux_Out6 = 23,
        Relay_off_Aux_Out7 = 24,

        Relay_toggle_Aux_Out0 = 33,
        Relay_toggle_Aux_Out1 = 34,
        Relay_toggle_Aux_Out2 = 35,
        Relay_toggle_Aux_Out3 = 36,
        Relay_toggle_Aux_Out4 = 37,
        Relay_toggle_Aux_Out5 = 38,
        Relay_toggle_Aux_Out6 = 39,
        Relay_toggle_Aux_Out7 = 40,

        Relay_pulse_Aux_Out0 = 49,
        Relay_pulse_Aux_Out1 = 50,
        Relay_pulse_Aux_Out2 = 51,
        Relay_pulse_Aux_Out3 = 52,
        Relay_pulse_Aux_Out4 = 53,
        Relay_pulse_Aux_Out5 = 54,
        Relay_pulse_Aux_Out6 = 55,
        Relay_pulse_Aux_Out7 = 56,

        Relay_pulse2_Aux_Out0 = 65,
        Relay_pulse2_Aux_Out1 = 66,
        Relay_pulse2_Aux_Out2 = 67,
        Relay_pulse2_Aux_Out3 = 68,
        Relay_pulse2_Aux_Out4 = 69,
        Relay_pulse2_Aux_Out5 = 70,
        Relay_pulse2_Aux_Out6 = 71,
        Relay_pulse2_Aux_Out7 = 72,
        Disarm = 73,
        DisarmPresets = 74,
        ArmPresets = 75,
        ArmPresetsWithAlarmSilenced = 76,
        Level1SetUnlocked = 77,
        Level1SetCardOnly = 78,
        Level1SetCardOrPIN = 79,
        Level1SetCardWithPin = 80,
        Level1SetPassageTimeNoPIN = 81,
        ArmFull = 82,
        ArmPerimeter = 83,
        ArmInterior = 84,
        ArmPerimeterWithRexBeep = 85,
        ArmInteriorWithRexBeep = 86,
        ArmFullWithRexBeep = 87,
        ArmFullyEx = 88,
        ArmDelayed = 89,

        /// <summary>
        /// Inputs follow the same bank rule from 145: disable is 145+N and enable 161+N for input
        /// N, so Input_Enable_Input4 = 161 + 4 = 165.
        /// </summary>
        Input_Disable_Input0 = 145,
        Input_Disable_Input1 = 146,
        Input_Disable_Input2 = 147,
        Input_Disable_Input3 = 148,
        Input_Disable_Input4 = 149,
        Input_Disable_Input5 = 150,
        Input_Disable_Input6 = 151,
        Input_Disable_Input7 = 152,

        Input_Enable_Input0 = 161,
        Input_Enable_Input1 = 162,
        Input_Enable_Input2 = 163,
        Input_Enable_Input3 = 164,
        Input_Enable_Input4 = 165,
        Input_Enable_Input5 = 166,
        Input_Enable_Input6 = 167,
        Input_Enable_Input7 = 168,

        /// <summary>
        /// Only readers 0 and 1 are named: disable is 177+N and enable 185+N.
        /// </summary>
        Reader_Disable_Reader0 = 177,
        Reader_Disable_Reader1 = 178,

        Reader_Enable_Reader0 = 185,
        Reader_Enable_Reader1 = 186,

        PIR_Motion_Sensor_Disable = 193,
        PIR_Motion_Sensor_Enable = 194,

        Alarm_Interface_TurnOn = 197,
        Alarm_Interface_TurnOff = 198,
        Alarm_Interface_Toggle = 199,

        /// <summary>
        /// The five emergency modes run 200–204 in the same order PanelActionCode uses at 176–180,
        /// but with different numbers.
        /// </summary>
        Emergency_Unlock_Mode_Disengage_Doors = 200,
        Emergency_Unlock_Mode_Silent_Unlock_Doors = 201,
        Emergency_Unlock_Mode_Silent_Unlock_Unprotected_Doors = 202,
        Emergency_Unlock_Mode_Sound_Unlock_Doors = 203,
        Emergency_Unlock_Mode_Sound_Unlock_Unprotected_Doors = 204,

        /// <summary>
        /// Door overrides repeat one mode order in three blocks: plain 210–216, auto-resume 220–226
        /// (plain + 10, so Door_over_auto_rel_Pin = 212 + 10 = 222) and toggles from 235. In
        /// PanelActionCode, 210 is Alarm_Interface_Toggle rather than a lockdown, so convert
        /// between the two enums by name, not by casting.
        /// </summary>
        [Description("Override Lockdown")]
        Door_override_Lockdown = 210,

        [Description("Override Card")]
        Door_override_Card = 211,

        [Description("Override Pin")]
        Door_override_Pin = 212,

        [Description("Override Card or Pin")]
        Door_override_CardOrPin = 213,

        [Description("Override Card and Pin")]
        Door_override_CardAndPin = 214,

        [Description("Override Unlock")]
        Door_override_Unlock = 215,

        [Description("Override First Credential In")]
        Door_override_UnlockWithFirstCardIn = 216,

        [Description("Override Lockdown with Auto-Resume")]
        Door_over_auto_rel_Lockdown = 220,

        [Description("Override Card with Auto-Resume")]
        Door_over_auto_rel_Card = 221,

        [Description("Override Pin with Auto-Resume")]
        Door_over_auto_rel_Pin = 222,

        [Description("Override Card or Pin with Auto-Resume")]
        Door_over_auto_rel_CardOrPin = 223,

        [Description("Override Card and Pin with Auto-Resume")]
        Door_over_auto_rel_CardAndPin = 224,

        [Description("Override Unlock with Auto-Resume ")]
        Door_over_auto_rel_Unlock = 225,

        [Description("Override First Credential In with Auto-Resume")]
        Door_over_auto_rel_UnlockWithFirstCardIn = 226,


        /// <summary>
        /// 230 cancels a door override and 231 cancels every output override; both sit between the
        /// auto-resume and toggle blocks.
        /// </summary>
        [Description("Cancel Override")]
        Door_override_cancel = 230,

        [Description("Cancel Output Overrides")]
        Relay_override_cancel_all = 231,

        //
        // Toggle Door Modes
        //
        [Description("Override Toggle Lockdown")]
        Door_over_toggle_Lockdown = 235,

        /// <summary>
        /// Toggles 235–242 follow the plain block's mode order and add DualCard at 242; 243 and 244
        /// are the only toggles with auto-resume.
        /// </summary>
        [Description("Override Toggle Card")]
        Door_over_toggle_Card = 236,

        [Description("Override Toggle Pin")]
        Door_over_toggle_Pin = 237,

        [Description("Override Toggle Card or Pin")]
        Door_over_toggle_CardOrPin = 238,

        [Description("Override Toggle Card and Pin")]
        Door_over_toggle_CardAndPin = 239,

        [Description("Override Toggle Unlock")]
        Door_over_toggle_Unlock = 240,

        [Description("Override Toggle First Credential In")]
        Door_over_toggle_UnlockWithFirstCardIn = 241,

        [Description("Override Toggle Dual Credential")]
        Door_over_toggle_DualCard = 242,

        [Description("Override Toggle Card with Auto-Resume")]
        Door_over_toggle_auto_resume_Card = 243,

        [Description("Override Toggle Unlock with Auto-Resume")]
        Door_over_toggle_auto_resume_Unlock = 244,

        /// <summary>
        /// 245 names all doors, and 246 and 247 name doors 1 and 2; these three carry no
        /// Description.
        /// </summary>
        FennoLin_All = 245,
        Open_Door1 = 246,
        Open_Door2 = 247,

        /// <summary>
        /// Every member lies between 1 and 255, so each value fits in one byte although the enum is
        /// int-based.
        /// </summary>
        [Description("No Action")]
        Do_nothing = 255,
    };

    #endregion Reader Actions

    #region User Control

    /// <summary>
    /// Numbering starts at 1, so a zero byte names no command; 1–3 differ only in how many users
    /// the name says are disabled, and 4–7 act on the temporary-user table.
    /// </summary>
    public enum UserControlCommandType : byte
    {
        Disable1User = 1,
        Disable2Users = 2,
        Disable3Users = 3,
        AddTempUser = 4,
        RemoveTempUser = 5,
        ClearTempUserTable = 6,
        SendTempUserInfo = 7
    };

    /// <summary>
    /// No underlying type is given, so it is int; Success is 0, so default(TempUserResult) or an
    /// unset field reads as Success.
    /// </summary>
    public enum TempUserResult
    {
        Success = 0,
        TempTableFull = 1,
        PanelOffline = 2,
        PanelUnsupported = 3,
        UnregisteredPanel = PanelOffline,
        UnsupportedModel = PanelUnsupported,
        InsufficientSpace = TempTableFull,
    }

    #endregion User Control
}
