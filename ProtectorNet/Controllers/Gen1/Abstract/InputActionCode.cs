/*
 * Lists the actions an input can trigger, as byte codes, in a current set and an older set.
 * Current codes cover relay control from 0x01 to 0x0A and emergency alarm actions from 0xB0. Older
 * codes group relay, alarm-interface, buzzer, door-override and emergency actions into numbered
 * bands.
 */
using System.ComponentModel;
using ProtectorNet.CommonActors;

namespace ProtectorNet.Controllers.Gen1.Abstract;

/// <summary>
/// Do_Nothing at 0x00 carries the No Action label, while Do_Nothing2 at 0xFF has no Description.
/// </summary>
public enum InputActionCode : byte
{
    [Description("No Action")]
    Do_Nothing = 0x00,

    [Description("Activate Selected Output")]
    Relay_Turn_On = 0x01,

    [Description("Deactivate Selected Output")]
    Relay_Turn_Off = 0x02,

    [Description("Toggle Selected Output")]
    Relay_Toggle = 0x03,

    [Description("Pulse Selected Output (High)")]
    Relay_Pulse_High = 0x04,

    [Description("Pulse Selected Output (Low)")]
    Relay_Pulse_Low = 0x05,

    [Description("Pulse Selected Output (Opposite)")]
    Relay_Pulse_Opposite = 0x06,

    [Description("Activate Multiple Outputs")]
    Relay_Turn_On_Multi = 0x07,

    [Description("Deactivate Multiple Outputs")]
    Relay_Turn_Off_Multi = 0x08,

    [Description("Toggle Multiple Outputs")]
    Relay_Toggle_Multi = 0x09,

    [Description("Cancel Running Actions")]
    Relay_Stop_Running_Actions = 0x0A,

    /// <summary>
    /// These codes have no Description attribute. Each sounding code is its silent counterpart plus
    /// 7, e.g. Silent_Unlock_All_Doors is 0xB2 and Sound_Unlock_All_Doors is 0xB9. Disengage at
    /// 0xB0 has no sounding pair.
    /// </summary>
    Emergency_Alarm_Disengage = 0xB0,
    Emergency_Alarm_Silent = 0xB1,
    Emergency_Alarm_Silent_Unlock_All_Doors = 0xB2,
    Emergency_Alarm_Silent_Unlock_Unprotected_Doors = 0xB3,
    Emergency_Alarm_Silent_Unlock_All_Floors = 0xB4,

    Emergency_Alarm_Sound = 0xB8,
    Emergency_Alarm_Sound_Unlock_All_Doors = 0xB9,
    Emergency_Alarm_Sound_Unlock_Unprotected_Doors = 0xBA,
    Emergency_Alarm_Sound_Unlock_All_Floors = 0xBB,

    Do_Nothing2 = 0xFF
}

/// <summary>
/// Older codes: each with_Sound relay code is its plain code plus 0x0A, e.g. Relay_pulse_Aux_Out
/// 0x03 and Relay_pulse_Aux_Out_with_Sound 0x0D. The alarm-interface codes follow the same offset,
/// from 0x14 to 0x1E.
/// </summary>
public enum InputActionCodeOld : byte
{
    [Description("Activate Selected Output")]
    Relay_on_Aux_Out = 0x00,

    [Description("Deactivate Selected Output")]
    Relay_off_Aux_Out = 0x01,

    [Description("Toggle Selected Output")]
    Relay_toggle_Aux_Out = 0x02,

    [Description("Pulse Selected Output")]
    Relay_pulse_Aux_Out = 0x03,

    [Description("Activate Selected Output with Sound")]
    Relay_on_Aux_Out_with_Sound = 0x0A,

    [Description("Deactivate Selected Output with Sound")]
    Relay_off_Aux_Out_with_Sound = 0x0B,

    [Description("Toggle Selected Output with Sound")]
    Relay_toggle_Aux_Out_with_Sound = 0x0C,

    [Description("Pulse Selected Output with Sound")]
    Relay_pulse_Aux_Out_with_Sound = 0x0d,

    [Description("Activate Alarm Interface")]
    Alarm_Interface_Turn_On = 0x14,

    [Description("Deactivate Alarm Interface")]
    Alarm_Interface_Turn_Off = 0x15,

    [Description("Toggle Alarm Interface")]
    Alarm_Interface_Toggle = 0x16,

    [Description("Activate Alarm Interface with Sound")]
    Alarm_Interface_Turn_On_with_Sound = 0x1E,

    [Description("Deactivate Alarm Interface with Sound")]
    Alarm_Interface_Turn_Off_with_Sound = 0x1F,

    [Description("Toggle Alarm Interface with Sound")]
    Alarm_Interface_Toggle_with_Sound = 0x20,

    [Description("Disengage Emergency Alarm")]
    Disengage_Fire_Alarm = 0x28,

    /// <summary>
    /// Buzzer_play_sound_n is 0x32 plus n, e.g. sound 3 is 0x35.
    /// </summary>
    [Description("Play Sound 0")]
    Buzzer_play_sound_0 = 0x32,

    [Description("Play Sound 1")]
    Buzzer_play_sound_1 = 0x33,

    [Description("Play Sound 2")]
    Buzzer_play_sound_2 = 0x34,

    [Description("Play Sound 3")]
    Buzzer_play_sound_3 = 0x35,

    [Description("Play Sound 4")]
    Buzzer_play_sound_4 = 0x36,

    [Description("Play Warning Sound")]
    Buzzer_play_sound_warning = 0x37,

    /// <summary>
    /// Door overrides form three bands with one mode order: Lockdown, Card, Pin, CardOrPin,
    /// CardAndPin, Unlock, UnlockWithFirstCardIn, DualCard. The plain band starts at 0x3D,
    /// AutoResume at 0x46 and Toggle at 0x50, so Card is 0x3E, 0x47 and 0x51. Cancel at 0x3C has no
    /// counterpart in the other bands.
    /// </summary>
    Door_Override_Cancel = 0x3C,
    Door_Override_Lockdown = 0x3D,
    Door_Override_Card = 0x3E,
    Door_Override_Pin = 0x3F,
    Door_Override_CardOrPin = 0x40,
    Door_Override_CardAndPin = 0x41,
    Door_Override_Unlock = 0x42,
    Door_Override_UnlockWithFirstCardIn = 0x43,
    Door_Override_DualCard = 0x44,

    Door_Override_AutoResume_Lockdown = 0x46,
    Door_Override_AutoResume_Card = 0x47,
    Door_Override_AutoResume_Pin = 0x48,
    Door_Override_AutoResume_CardOrPin = 0x49,
    Door_Override_AutoResume_CardAndPin = 0x4A,
    Door_Override_AutoResume_Unlock = 0x4B,
    Door_Override_AutoResume_UnlockWithFirstCardIn = 0x4C,
    Door_Override_AutoResume_DualCard = 0x4D,

    Door_Override_Toggle_Lockdown = 0x50,
    Door_Override_Toggle_Card = 0x51,
    Door_Override_Toggle_Pin = 0x52,
    Door_Override_Toggle_CardOrPin = 0x53,
    Door_Override_Toggle_CardAndPin = 0x54,
    Door_Override_Toggle_Unlock = 0x55,
    Door_Override_Toggle_UnlockWithFirstCardIn = 0x56,
    Door_Override_Toggle_DualCard = 0x57,

    [Description("Override Doors with Crisis Level")]
    Override_All_Doors_Card_with_Security_Level = 0xDC,

    [Description("Emergency Alarm - Unlock Doors with Buzzer")]
    Fire_Unlock_All_Doors_With_Buzzer = 0xE6,

    [Description("Emergency Alarm - Unlock Doors")]
    Fire_Unlock_All_Doors_Silently = 0xE7,

    [Description("Emergency Alarm - Unlock Unprotected Doors with Buzzer")]
    Fire_Unlock_Unprotected_Doors_With_Buzzer = 0xE8,

    [Description("Emergency Alarm - Unlock Unprotected Doors")]
    Fire_Unlock_Unprotected_Doors_Silently = 0xE9,

    [Description("Emergency Alarm - Buzzer Only")]
    Fire_Buzzer_Only = 0xEA,

    /// <summary>
    /// FennoLin and the override codes have no Description, so they have no display label.
    /// </summary>
    FennoLin = 0xF5,
    /// <summary>
    /// The five Emergency codes run 0xF0 to 0xF4, just below FennoLin at 0xF5 even though FennoLin
    /// is declared first; declaration order does not set the values.
    /// </summary>
    [Description("Emergency - Fire")]
    EmergencyFire = 0xF0,
    [Description("Emergency - Auxiliary")]
    EmergencyAuxiliary = 0xF1,
    [Description("Emergency - Police")]
    EmergencyPolice = 0xF2,
    [Description("Emergency - Panic")]
    EmergencyPanic = 0xF3,
    [Description("Emergency - Medical")]
    EmergencyMedical = 0xF4,

    /// <summary>
    /// Do_nothing is 0xFF here, while 0x00 in this set is Relay_on_Aux_Out, so a zeroed byte or
    /// default value decodes to that action rather than to no action.
    /// </summary>
    [Description("No Action")]
    Do_nothing = 0xFF
}
