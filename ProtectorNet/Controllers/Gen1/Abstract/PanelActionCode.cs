/*
 * Numbers every action a panel can be told to perform as a short, with its label and the kind of
 * object it acts on. PanelActionTargetType names that kind as a string ("Output", "Input",
 * "Reader", "Door", "UnmanagedDoor", "Floor") or null when no target is needed. allowMultiple: true
 * marks actions that take several targets at once. Values are explicit and leave gaps between
 * groups, so a new member can take a free number without renumbering. Within the door and floor
 * groups the modes keep a fixed order, so a group's start plus the mode's offset gives the code.
 */
using ProtectorNet.CommonActors;
using System.ComponentModel;

namespace ProtectorNet.Controllers.Gen1.Abstract
{
    /// <summary>
    /// The explicit numbers, not member order, define each value, so reordering members changes
    /// nothing but changing a number changes the code; all shown values lie from 0 to 225, well
    /// inside short's range.
    /// </summary>
    public enum PanelActionCode : short
    {
        #region Relays And Outputs

        /// <summary>
        /// Do_Nothing is 0, so an unset action code reads as no action, and its null target type
        /// means no target is picked.
        /// </summary>
        [Description("No Action")]
        [PanelActionTargetType(null)]
        Do_Nothing = 0,

        [Description("Output - Activate")]
        [PanelActionTargetType("Output")]
        Relay_Turn_On = 1,

        [Description("Output - Deactivate")]
        [PanelActionTargetType("Output")]
        Relay_Turn_Off = 2,

        [Description("Output - Toggle")]
        [PanelActionTargetType("Output")]
        Relay_Toggle = 3,

        [Description("Output - Pulse High")]
        [PanelActionTargetType("Output")]
        Relay_Pulse_High = 4,

        [Description("Output - Pulse Low")]
        [PanelActionTargetType("Output")]
        Relay_Pulse_Low = 5,

        [Description("Output - Pulse Opposite")]
        [PanelActionTargetType("Output")]
        Relay_Pulse_Opposite = 6,

        /// <summary>
        /// The multi versions do not share one offset: Turn On 1, Turn Off 2 and Toggle 3 become 7,
        /// 8 and 9 (base + 6), while Pulse High 4 and Pulse Low 5 become 14 and 15 (base + 10).
        /// Pulse Opposite has no multi version.
        /// </summary>
        [Description("Output - Activate Multiple")]
        [PanelActionTargetType("Output", allowMultiple: true)]
        Relay_Turn_On_Multi = 7,

        [Description("Output - Deactivate Multiple")]
        [PanelActionTargetType("Output", allowMultiple: true)]
        Relay_Turn_Off_Multi = 8,

        [Description("Output - Toggle Multiple")]
        [PanelActionTargetType("Output", allowMultiple: true)]
        Relay_Toggle_Multi = 9,

        [Description("Output - Pulse High Multiple")]
        [PanelActionTargetType("Output", allowMultiple: true)]
        Relay_Pulse_High_Multi = 14,

        [Description("Output - Pulse Low Multiple")]
        [PanelActionTargetType("Output", allowMultiple: true)]
        Relay_Pulse_Low_Multi = 15,
        #endregion Relays And Outputs

        #region Inputs

        /// <summary>
        /// Inputs use 24 and 25; 10–13 and 16–23 have no member.
        /// </summary>
        [Description("Input - Disable")]
        [PanelActionTargetType("Input")]
        Input_Disable = 24,

        [Description("Input - Enable")]
        [PanelActionTargetType("Input")]
        Input_Enable = 25,

        #endregion Inputs

        #region Door Overrides - Readers

        /// <summary>
        /// Readers are targeted at 28 and 29, apart from the input codes 24 and 25.
        /// </summary>
        [Description("Reader - Disable")]
        [PanelActionTargetType("Reader")]
        Reader_Disable = 28,

        [Description("Reader - Enable")]
        [PanelActionTargetType("Reader")]
        Reader_Enable = 29,

        #endregion Door Overrides - Readers

        #region Door Overrides - Physical Door

        /// <summary>
        /// Door overrides run from Cancel at 32 through eight modes at 33–40: Lockdown, Card, Pin,
        /// CardOrPin, CardAndPin, Unlock, UnlockWithFirstCardIn, DualCard. The auto-resume (48–55)
        /// and toggle (80–87) groups repeat that order, so Door_Override_Pin 35 becomes 35 + 15 =
        /// 50 with auto-resume and 35 + 47 = 82 as a toggle.
        /// </summary>
        [Description("Door - Resume Override")]
        [PanelActionTargetType("Door", allowMultiple: true)]
        Door_Override_Cancel = 32,

        [Description("Door - Override Lockdown")]
        [PanelActionTargetType("Door", allowMultiple: true)]
        Door_Override_Lockdown = 33,

        [Description("Door - Override Card")]
        [PanelActionTargetType("Door", allowMultiple: true)]
        Door_Override_Card = 34,

        [Description("Door - Override Pin")]
        [PanelActionTargetType("Door", allowMultiple: true)]
        Door_Override_Pin = 35,

        [Description("Door - Override Card or Pin")]
        [PanelActionTargetType("Door", allowMultiple: true)]
        Door_Override_CardOrPin = 36,

        [Description("Door - Override Card and Pin")]
        [PanelActionTargetType("Door", allowMultiple: true)]
        Door_Override_CardAndPin = 37,

        [Description("Door - Override Unlock")]
        [PanelActionTargetType("Door", allowMultiple: true)]
        Door_Override_Unlock = 38,

        [Description("Door - Override First Credential In")]
        [PanelActionTargetType("Door", allowMultiple: true)]
        Door_Override_UnlockWithFirstCardIn = 39,

        [Description("Door - Override Dual Credential")]
        [PanelActionTargetType("Door", allowMultiple: true)]
        Door_Override_DualCard = 40,

        #endregion Door Overrides - Physical Door

        #region Door Overrides - Unmanaged Doors

        /// <summary>
        /// Unmanaged doors have only Cancel, Lock and Unlock at 43–45 and take one target each,
        /// unlike the door group.
        /// </summary>
        [Description("Unmanaged Door - Resume")]
        [PanelActionTargetType("UnmanagedDoor")]
        UmDoor_Override_Cancel = 43,

        [Description("Unmanaged Door - Override Lock")]
        [PanelActionTargetType("UnmanagedDoor")]
        UmDoor_Override_Lock = 44,

        [Description("Unmanaged Door - Override Unlock")]
        [PanelActionTargetType("UnmanagedDoor")]
        UmDoor_Override_Unlock = 45,

        #endregion Door Overrides - Unmanaged Doors

        #region Door Overrides - Physical Door With Auto Resume

        /// <summary>
        /// Each code here is the matching plain override plus 15; this group has no cancel code.
        /// </summary>
        [Description("Door - Override Lockdown with Auto Resume")]
        [PanelActionTargetType("Door", allowMultiple: true)]
        Door_Override_AutoResume_Lockdown = 48,

        [Description("Door - Override Card with Auto Resume")]
        [PanelActionTargetType("Door", allowMultiple: true)]
        Door_Override_AutoResume_Card = 49,

        [Description("Door - Override Pin with Auto Resume")]
        [PanelActionTargetType("Door", allowMultiple: true)]
        Door_Override_AutoResume_Pin = 50,

        [Description("Door - Override Card Or Pin with Auto Resume")]
        [PanelActionTargetType("Door", allowMultiple: true)]
        Door_Override_AutoResume_CardOrPin = 51,

        [Description("Door - Override Card And Pin with Auto Resume")]
        [PanelActionTargetType("Door", allowMultiple: true)]
        Door_Override_AutoResume_CardAndPin = 52,

        [Description("Door - Override Unlock with Auto Resume")]
        [PanelActionTargetType("Door", allowMultiple: true)]
        Door_Override_AutoResume_Unlock = 53,

        [Description("Door - Override First Credential In with Auto Resume")]
        [PanelActionTargetType("Door", allowMultiple: true)]
        Door_Override_AutoResume_UnlockWithFirstCardIn = 54,

        [Description("Door - Override Dual Credential with Auto Resume")]
        [PanelActionTargetType("Door", allowMultiple: true)]
        Door_Override_AutoResume_DualCard = 55,

        #endregion Door Overrides - Physical Door With Auto Resume

        #region Door Overrides - Unmanaged Doors With Auto Resume

        /// <summary>
        /// Auto-resume lock and unlock for unmanaged doors are the plain codes plus 14: 44 becomes
        /// 58 and 45 becomes 59.
        /// </summary>
        [Description("Unmanaged Door - Override Lock with Auto Resume")]
        [PanelActionTargetType("UnmanagedDoor")]
        UmDoor_Override_AutoResume_Lock = 58,

        [Description("Unmanaged Door - Override Unlock with Auto Resume")]
        [PanelActionTargetType("UnmanagedDoor")]
        UmDoor_Override_AutoResume_Unlock = 59,

        #endregion Door Overrides - Unmanaged Doors With Auto Resume

        #region Security Level Changes

        /// <summary>
        /// 64 sets the level on the chosen doors and 65 reverts it.
        /// </summary>
        [Description("Door - Set Crisis Level")]
        [PanelActionTargetType("Door", allowMultiple: true)]
        Door_Security_Level_Change = 64,

        [Description("Door - Reset Crisis Level")]
        [PanelActionTargetType("Door", allowMultiple: true)]
        Door_Security_Level_Revert = 65,

        #endregion Security Level Changes

        #region Alarms

        /// <summary>
        /// 70 is the only alarm action and it can act on several doors.
        /// </summary>
        [Description("Door - Disable Held Open Buzer")]
        [PanelActionTargetType("Door", allowMultiple: true)]
        Door_Disable_Held_Open_Buzzer = 70,

        #endregion Alarms

        #region Door Overrides - Toggles

        /// <summary>
        /// Toggles keep the mode order of 33–40 but start at 80, and no toggle cancel code exists.
        /// </summary>
        [Description("Door - Override Toggle Lockdown")]
        [PanelActionTargetType("Door", allowMultiple: true)]
        Door_Override_Toggle_Lockdown = 80,

        [Description("Door - Override Toggle Card")]
        [PanelActionTargetType("Door", allowMultiple: true)]
        Door_Override_Toggle_Card = 81,

        [Description("Door - Override Toggle PIN")]
        [PanelActionTargetType("Door", allowMultiple: true)]
        Door_Override_Toggle_Pin = 82,

        [Description("Door - Override Toggle Card or PIN")]
        [PanelActionTargetType("Door", allowMultiple: true)]
        Door_Override_Toggle_CardOrPin = 83,

        [Description("Door - Override Toggle Card and PIN")]
        [PanelActionTargetType("Door", allowMultiple: true)]
        Door_Override_Toggle_CardAndPin = 84,

        [Description("Door - Override Toggle Unlock")]
        [PanelActionTargetType("Door", allowMultiple: true)]
        Door_Override_Toggle_Unlock = 85,

        [Description("Door - Override Toggle First Credential In")]
        [PanelActionTargetType("Door", allowMultiple: true)]
        Door_Override_Toggle_UnlockWithFirstCardIn = 86,

        [Description("Door - Override Toggle Dual Credential")]
        [PanelActionTargetType("Door", allowMultiple: true)]
        Door_Override_Toggle_DualCard = 87,

        #endregion Door Overrides - Toggles

        #region Floor Overrides

        /// <summary>
        /// Floors support four plain states at 112–115 (Cancel, Lockdown, Card, Unlock) and take
        /// one target per action, unlike doors.
        /// </summary>
        [Description("Floor - Resume Override")]
        [PanelActionTargetType("Floor")]
        Floor_Override_Cancel = 112,

        [Description("Floor - Override Lockdown")]
        [PanelActionTargetType("Floor")]
        Floor_Override_Lockdown = 113,

        [Description("Floor - Override Card")]
        [PanelActionTargetType("Floor")]
        Floor_Override_Card = 114,

        [Description("Floor - Override Unlock")]
        [PanelActionTargetType("Floor")]
        Floor_Override_Unlock = 115,

        /// <summary>
        /// Auto-resume floor codes are the plain code plus 7, for example Floor_Override_Card 114 +
        /// 7 = 121.
        /// </summary>
        [Description("Floor - Override Lockdown with Auto Resume")]
        [PanelActionTargetType("Floor")]
        Floor_Override_AutoResume_Lockdown = 120,

        [Description("Floor - Override Card with Auto Resume")]
        [PanelActionTargetType("Floor")]
        Floor_Override_AutoResume_Card = 121,

        [Description("Floor - Override Unlock with Auto Resume")]
        [PanelActionTargetType("Floor")]
        Floor_Override_AutoResume_Unlock = 122,

        #endregion Floor Overrides

        #region Software Inputs

        /// <summary>
        /// These codes and the counter and buzzer codes up to 169 carry neither a Description nor a
        /// target type; 138 has no member.
        /// </summary>
        Software_Input_On = 136,
        Software_Input_Off = 137,
        Software_Input_Pulse_On = 139,
        Software_Input_Pulse_Off = 140,

        #endregion Software Inputs

        #region Software Counters

        /// <summary>
        /// Counter codes run 160–163; 164 has no member, and the buzzer codes start at 165.
        /// </summary>
        Counter_Min_and_Max_Values = 160,
        Counter_Set_and_Compare_Values = 161,
        Counter_Up = 162,
        Counter_Down = 163,

        #endregion Software Counters

        #region Software Buzzers

        /// <summary>
        /// 165–168 differ in how many times the names say the sound plays, and 169 stops it.
        /// </summary>
        Buzzer_Play_Sound = 165,
        Buzzer_Play_Sound_2_Times = 166,
        Buzzer_Play_Sound_3_Times = 167,
        Buzzer_Play_Sound_Endless = 168,
        Buzzer_Stop_Sound = 169,

        #endregion Software Buzzers

        #region Emergency Alarms

        /// <summary>
        /// The five emergency modes run 176–180 in the same order ReaderSpecialActionCode uses at
        /// 200–204, and each can act on several doors.
        /// </summary>
        [Description("Emergency Alarm - Disengage")]
        [PanelActionTargetType("Door", allowMultiple: true)]
        Emergency_Alarm_Disengage = 176,

        [Description("Emergency Alarm (Silent) - Unlock Doors")]
        [PanelActionTargetType("Door", allowMultiple: true)]
        Emergency_Alarm_Silent_Unlock_All_Doors = 177,

        [Description("Emergency Alarm (Silent) - Unlock Unprotected Doors")]
        [PanelActionTargetType("Door", allowMultiple: true)]
        Emergency_Alarm_Silent_Unlock_Unprotected_Doors = 178,

        [Description("Emergency Alarm - Unlock Doors")]
        [PanelActionTargetType("Door", allowMultiple: true)]
        Emergency_Alarm_Sound_Unlock_All_Doors = 179,

        [Description("Emergency Alarm - Unlock Unprotected Doors")]
        [PanelActionTargetType("Door", allowMultiple: true)]
        Emergency_Alarm_Sound_Unlock_Unprotected_Doors = 180,

        [Description("Emergency - Fire")]
        [PanelActionTargetType(null)]
        EmergencyFire = 181,

        [Description("Emergency - Auxiliary")]
        [PanelActionTargetType(null)]
        EmergencyAuxiliary = 182,

        [Description("Emergency - Police")]
        [PanelActionTargetType(null)]
        EmergencyPolice = 183,

        [Description("Emergency - Panic")]
        [PanelActionTargetType(null)]
        EmergencyPanic = 184,

        [Description("Emergency - Medical")]
        [PanelActionTargetType(null)]
        EmergencyMedical = 185,

        #endregion Emergency Alarms

        #region Buzzer Stops

        /// <summary>
        /// Buzzer_Stop_All needs no target; 201–203 each act on one door, and 204 acts on a reader.
        /// </summary>
        [Description("Buzzer - Stop All")]
        [PanelActionTargetType(null)]
        Buzzer_Stop_All = 200,

        [Description("Buzzer - Stop External")]
        [PanelActionTargetType("Door")]
        Buzzer_Stop_Door_External = 201,

        [Description("Buzzer - Stop Door")]
        [PanelActionTargetType("Door")]
        Buzzer_Stop_Door_Reader = 202,

        [Description("Buzzer - Stop Both")]
        [PanelActionTargetType("Door")]
        Buzzer_Stop_Door_Both = 203,

        [Description("Buzzer - Stop Reader")]
        [PanelActionTargetType("Reader")]
        Buzzer_Stop_Reader = 204,

        #endregion Buzzer Stops

        #region Sirens

        /// <summary>
        /// The alarm interface codes need no target; ReaderSpecialActionCode numbers the same three
        /// actions 197–199, so casting between the two enums would pick different actions.
        /// </summary>
        [Description("Alarm Interface Activate")]
        [PanelActionTargetType(null)]
        Alarm_Interface_TurnOn = 208,

        [Description("Alarm Interface Deactivate")]
        [PanelActionTargetType(null)]
        Alarm_Interface_TurnOff = 209,

        [Description("Alarm Interface Toggle")]
        [PanelActionTargetType(null)]
        Alarm_Interface_Toggle = 210,
        
        /// <summary>
        /// FennoLin at 225 targets one door and carries no Description.
        /// </summary>
        [PanelActionTargetType("Door")]
        FennoLin = 225

        #endregion Sirens
    }
}
