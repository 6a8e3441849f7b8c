/*
 * Lists the actions a Gen1 panel can be told to perform, each a short code tagged with
 * PanelActionTargetType, whose arguments are a target kind string or null and a flag, and with
 * Description for its display label. Codes are grouped by numeric range: outputs 1 to 15, input
 * 24, door and unmanaged-door codes interleaved from 32 to 87, floors 112 to 122, emergency alarms
 * 176 to 194, buzzers 200 to 204, the alarm interface 208 to 210 and FennoLin at 225. Numbers
 * between the ranges have no member, so casting one, such as 10, gives a value with no member name
 * or attributes.
 */
namespace ProtectorNet.Controllers.Gen1.Abstract
{
    using System.ComponentModel;
    /// <summary>
    /// Backed by short although every assigned value lies between 0 and 225; Do_Nothing is 0, so
    /// default(PanelActionCode) and any unassigned field of this type read as Do_Nothing.
    /// </summary>
    public enum PanelActionCode : short
    {
        /// <summary>
        ///     <para lang="en">do nothing</para>
        /// </summary>
        [PanelActionTargetType(null, false)]
        [Description("No Action")]
        Do_Nothing = 0,
        /// <summary>
        ///     <para lang="en">turn on output</para>
        /// </summary>
        [PanelActionTargetType("Output", false)]
        [Description("Output - Activate")]
        Relay_Turn_On = 1,
        /// <summary>
        ///     <para lang="en">turn off output</para>
        /// </summary>
        [PanelActionTargetType("Output", false)]
        [Description("Output - Deactivate")]
        Relay_Turn_Off = 2,
        [PanelActionTargetType("Output", false)]
        [Description("Output - Toggle")]
        Relay_Toggle = 3,
        /// <summary>
        /// Pulse High (4) and Pulse Low (5) pair with their Multiple forms at 14 and 15, an offset
        /// of 10, whereas Activate, Deactivate and Toggle use an offset of 6 (1 to 7, 2 to 8, 3 to
        /// 9).
        /// </summary>
        [PanelActionTargetType("Output", false)]
        [Description("Output - Pulse High")]
        Relay_Pulse_High = 4,
        [PanelActionTargetType("Output", false)]
        [Description("Output - Pulse Low")]
        Relay_Pulse_Low = 5,
        /// <summary>
        /// Pulse Opposite (6) is the only output action without a Multiple form.
        /// </summary>
        [PanelActionTargetType("Output", false)]
        [Description("Output - Pulse Opposite")]
        Relay_Pulse_Opposite = 6,
        /// <summary>
        /// The five Multiple forms (7, 8, 9, 14, 15) are the only Output-targeted members passing
        /// true as the flag; codes 1 to 6 all pass false.
        /// </summary>
        [PanelActionTargetType("Output", true)]
        [Description("Output - Activate Multiple")]
        Relay_Turn_On_Multi = 7,
        [PanelActionTargetType("Output", true)]
        [Description("Output - Deactivate Multiple")]
        Relay_Turn_Off_Multi = 8,
        [PanelActionTargetType("Output", true)]
        [Description("Output - Toggle Multiple")]
        Relay_Toggle_Multi = 9,
        [PanelActionTargetType("Output", true)]
        [Description("Output - Pulse High Multiple")]
        Relay_Pulse_High_Multi = 14,
        [PanelActionTargetType("Output", true)]
        [Description("Output - Pulse Low Multiple")]
        Relay_Pulse_Low_Multi = 15,
        /// <summary>
        /// Input - Disable at 24 is the only member targeting Input.
        /// </summary>
        [PanelActionTargetType("Input", false)]
        [Description("Input - Disable")]
        Input_Make_Disable = 24,
        /// <summary>
        /// Door override block: 32 is the Resume Override code named Cancel, and 33 to 40 select
        /// the eight override modes. Every Door-targeted member passes true as the flag except the
        /// three buzzer stops at 201 to 203 and FennoLin.
        /// </summary>
        [PanelActionTargetType("Door", true)]
        [Description("Door - Resume Override")]
        Door_Override_Cancel = 32,
        [PanelActionTargetType("Door", true)]
        [Description("Door - Override Lockdown")]
        Door_Override_Lockdown = 33,
        [PanelActionTargetType("Door", true)]
        [Description("Door - Override Card")]
        Door_Override_Card = 34,
        [PanelActionTargetType("Door", true)]
        [Description("Door - Override Pin")]
        Door_Override_Pin = 35,
        [PanelActionTargetType("Door", true)]
        [Description("Door - Override Card or Pin")]
        Door_Override_CardOrPin = 36,
        [PanelActionTargetType("Door", true)]
        [Description("Door - Override Card and Pin")]
        Door_Override_CardAndPin = 37,
        [PanelActionTargetType("Door", true)]
        [Description("Door - Override Unlock")]
        Door_Override_Unlock = 38,
        [PanelActionTargetType("Door", true)]
        [Description("Door - Override First Credential In")]
        Door_Override_UnlockWithFirstCardIn = 39,
        [PanelActionTargetType("Door", true)]
        [Description("Door - Override Dual Credential")]
        Door_Override_DualCard = 40,
        /// <summary>
        /// Unmanaged-door actions pass false as the flag and offer only Resume, Lock and Unlock;
        /// their auto-resume forms are the plain code plus 14, 44 to 58 and 45 to 59.
        /// </summary>
        [PanelActionTargetType("UnmanagedDoor", false)]
        [Description("Unmanaged Door - Resume")]
        UmDoor_Override_Cancel = 43,
        [PanelActionTargetType("UnmanagedDoor", false)]
        [Description("Unmanaged Door - Override Lock")]
        UmDoor_Override_Lock = 44,
        [PanelActionTargetType("UnmanagedDoor", false)]
        [Description("Unmanaged Door - Override Unlock")]
        UmDoor_Override_Unlock = 45,
        /// <summary>
        /// Each auto-resume door override is its plain form plus 15, for example Lockdown 33 to 48
        /// and Dual Credential 40 to 55; Resume Override at 32 has no auto-resume form.
        /// </summary>
        [PanelActionTargetType("Door", true)]
        [Description("Door - Override Lockdown with Auto Resume")]
        Door_Override_AutoResume_Lockdown = 48,
        [PanelActionTargetType("Door", true)]
        [Description("Door - Override Card with Auto Resume")]
        Door_Override_AutoResume_Card = 49,
        [PanelActionTargetType("Door", true)]
        [Description("Door - Override Pin with Auto Resume")]
        Door_Override_AutoResume_Pin = 50,
        [PanelActionTargetType("Door", true)]
        [Description("Door - Override Card Or Pin with Auto Resume")]
        Door_Override_AutoResume_CardOrPin = 51,
        [PanelActionTargetType("Door", true)]
        [Description("Door - Override Card And Pin with Auto Resume")]
        Door_Override_AutoResume_CardAndPin = 52,
        [PanelActionTargetType("Door", true)]
        [Description("Door - Override Unlock with Auto Resume")]
        Door_Override_AutoResume_Unlock = 53,
        [PanelActionTargetType("Door", true)]
        [Description("Door - Override First Credential In with Auto Resume")]
        Door_Override_AutoResume_UnlockWithFirstCardIn = 54,
        [PanelActionTargetType("Door", true)]
        [Description("Door - Override Dual Credential with Auto Resume")]
        Door_Override_AutoResume_DualCard = 55,
        [PanelActionTargetType("UnmanagedDoor", false)]
        [Description("Unmanaged Door - Override Lock with Auto Resume")]
        UmDoor_Override_AutoResume_Lock = 58,
        [PanelActionTargetType("UnmanagedDoor", false)]
        [Description("Unmanaged Door - Override Unlock with Auto Resume")]
        UmDoor_Override_AutoResume_Unlock = 59,
        /// <summary>
        /// Set and Reset Crisis Level are adjacent codes, 64 and 65.
        /// </summary>
        [PanelActionTargetType("Door", true)]
        [Description("Door - Set Crisis Level")]
        Door_Security_Level_Change = 64,
        [PanelActionTargetType("Door", true)]
        [Description("Door - Reset Crisis Level")]
        Door_Security_Level_Revert = 65,
        [PanelActionTargetType("Door", true)]
        [Description("Door - Disable Held Open Buzer")]
        Door_Disable_Held_Open_Buzzer = 70,
        /// <summary>
        /// Each toggle door override is its auto-resume form plus 32, for example Lockdown 48 to 80
        /// and Dual Credential 55 to 87, with no resume code in the block.
        /// </summary>
        [PanelActionTargetType("Door", true)]
        [Description("Door - Override Toggle Lockdown")]
        Door_Override_Toggle_Lockdown = 80,
        [PanelActionTargetType("Door", true)]
        [Description("Door - Override Toggle Card")]
        Door_Override_Toggle_Card = 81,
        [PanelActionTargetType("Door", true)]
        [Description("Door - Override Toggle PIN")]
        Door_Override_Toggle_Pin = 82,
        [PanelActionTargetType("Door", true)]
        [Description("Door - Override Toggle Card or PIN")]
        Door_Override_Toggle_CardOrPin = 83,
        [PanelActionTargetType("Door", true)]
        [Description("Door - Override Toggle Card and PIN")]
        Door_Override_Toggle_CardAndPin = 84,
        [PanelActionTargetType("Door", true)]
        [Description("Door - Override Toggle Unlock")]
        Door_Override_Toggle_Unlock = 85,
        [PanelActionTargetType("Door", true)]
        [Description("Door - Override Toggle First Card In")]
        Door_Override_Toggle_UnlockWithFirstCardIn = 86,
        [PanelActionTargetType("Door", true)]
        [Description("Door - Override Toggle Dual Credential")]
        Door_Override_Toggle_DualCard = 87,
        /// <summary>
        /// Floor actions pass false as the flag and lack PIN and dual-credential modes; each
        /// auto-resume form is its plain code plus 7, for example Lockdown 113 to 120 and Unlock
        /// 115 to 122.
        /// </summary>
        [PanelActionTargetType("Floor", false)]
        [Description("Floor - Resume Override")]
        Floor_Override_Cancel = 112,
        [PanelActionTargetType("Floor", false)]
        [Description("Floor - Override Lockdown")]
        Floor_Override_Lockdown = 113,
        [PanelActionTargetType("Floor", false)]
        [Description("Floor - Override Card")]
        Floor_Override_Card = 114,
        [PanelActionTargetType("Floor", false)]
        [Description("Floor - Override Unlock")]
        Floor_Override_Unlock = 115,
        [PanelActionTargetType("Floor", false)]
        [Description("Floor - Override Lockdown with Auto Resume")]
        Floor_Override_AutoResume_Lockdown = 120,
        [PanelActionTargetType("Floor", false)]
        [Description("Floor - Override Card with Auto Resume")]
        Floor_Override_AutoResume_Card = 121,
        [PanelActionTargetType("Floor", false)]
        [Description("Floor - Override Unlock with Auto Resume")]
        Floor_Override_AutoResume_Unlock = 122,
        /// <summary>
        /// Emergency alarm actions are typed as Door targets with the flag true, although their
        /// Descriptions name the alarm.
        /// </summary>
        [PanelActionTargetType("Door", true)]
        [Description("Emergency Alarm - Disengage")]
        Emergency_Alarm_Disengage = 176,
        /// <summary>
        /// The silent variants sit at 184 and 185; the sounding unlock variants below are these
        /// plus 9, at 193 and 194.
        /// </summary>
        [PanelActionTargetType("Door", true)]
        [Description("Emergency Alarm (Silent) - Unlock Doors")]
        Emergency_Alarm_Silent_Unlock_All_Doors = 184,
        [PanelActionTargetType("Door", true)]
        [Description("Emergency Alarm (Silent) - Unlock Unprotected Doors")]
        Emergency_Alarm_Silent_Unlock_Unprotected_Doors = 185,
        [PanelActionTargetType("Door", true)]
        [Description("Emergency Alarm - Sound")]
        Emergency_Alarm_Sound = 192,
        [PanelActionTargetType("Door", true)]
        [Description("Emergency Alarm - Unlock Doors")]
        Emergency_Alarm_Sound_Unlock_All_Doors = 193,
        [PanelActionTargetType("Door", true)]
        [Description("Emergency Alarm - Unlock Unprotected Doors")]
        Emergency_Alarm_Sound_Unlock_Unprotected_Doors = 194,
        /// <summary>
        /// Buzzer_Stop_All passes a null target, as do Do_Nothing and the three alarm-interface
        /// actions; the next three buzzer stops name Door and Buzzer_Stop_Reader names Reader.
        /// </summary>
        [PanelActionTargetType(null, false)]
        [Description("Buzzer - Stop All")]
        Buzzer_Stop_All = 200,
        [PanelActionTargetType("Door", false)]
        [Description("Buzzer - Stop External")]
        Buzzer_Stop_Door_External = 201,
        [PanelActionTargetType("Door", false)]
        [Description("Buzzer - Stop Door")]
        Buzzer_Stop_Door_Reader = 202,
        [PanelActionTargetType("Door", false)]
        [Description("Buzzer - Stop Both")]
        Buzzer_Stop_Door_Both = 203,
        [PanelActionTargetType("Reader", false)]
        [Description("Buzzer - Stop Reader")]
        Buzzer_Stop_Reader = 204,
        /// <summary>
        /// Activate, Deactivate and Toggle run 208, 209, 210, the same order as output codes 1, 2
        /// and 3.
        /// </summary>
        [PanelActionTargetType(null, false)]
        [Description("Alarm Interface Activate")]
        Alarm_Interface_TurnOn = 208,
        [PanelActionTargetType(null, false)]
        [Description("Alarm Interface Deactivate")]
        Alarm_Interface_TurnOff = 209,
        [PanelActionTargetType(null, false)]
        [Description("Alarm Interface Toggle")]
        Alarm_Interface_Toggle = 210,
        /// <summary>
        /// FennoLin has no Description attribute, so any text derived from that attribute is
        /// absent for this member.
        /// </summary>
        [PanelActionTargetType("Door", false)]
        FennoLin = 225,
    }
}
