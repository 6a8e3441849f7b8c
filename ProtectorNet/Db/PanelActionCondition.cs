/*
 * Byte-valued conditions a panel action can test, each with a Description text for display. Values
 * fall into groups with gaps between them: inputs from 0x01, outputs from 0x28, doors from 0x58,
 * floors from 0x78 and user roles from 0xA8. The value alone therefore shows which group a
 * condition belongs to.
 */
using ProtectorNet.CommonActors;
using System.ComponentModel;

namespace ProtectorNet.Db
{
    public enum PanelActionCondition:byte
    {
        /// <summary>
        /// No_Condition and No_Condition2 both have the description "No Condition", so mapping a
        /// description back to a value cannot tell 0x00 from 0xFF.
        /// </summary>
        [Description("No Condition")]
        No_Condition                  = 0x00,

        /// <summary>
        /// Input conditions occupy 0x01 to 0x04, with the TZ Allowed variants following the plain
        /// on and off tests.
        /// </summary>
        [Description("Input - If On")]
        If_Input_On                 = 0x01,
        [Description("Input - If Off")]
        If_Input_Off                = 0x02,
        [Description("Input - If On with TZ Allowed")]
        If_Input_On_With_Tz_Allowed  = 0x03,
        [Description("Input - If Off with TZ Allowed")]
        If_Input_Off_With_Tz_Allowed = 0x04,

        [Description("Output - If On")]
        If_Output_On                = 0x28,
        [Description("Output - If Off")]
        If_Output_Off               = 0x29,

        /// <summary>
        /// Single-door conditions run from 0x58 to 0x60; If_Door_Held_Or_Forced_Open at 0x5C covers
        /// both cases of the two members before it.
        /// </summary>
        [Description("Door - If Any Open")]
        If_Door_Any_Open         = 0x58,
        [Description("Door - If Open")]
        If_Door_Open             = 0x59,
        [Description("Door - If Held Open")]
        If_Door_Held_Open        = 0x5A,
        [Description("Door - If Forced Open")]
        If_Door_Forced_Open      = 0x5B,
        [Description("Door - If Held or Forced Open")]
        If_Door_Held_Or_Forced_Open = 0x5C,
        [Description("Door - If Closed")]
        If_Door_Closed           = 0x5D,
        [Description("Door - If Unlocked")]
        If_Door_Unlocked         = 0x5E,
        [Description("Door - If Locked")]
        If_Door_Locked           = 0x5F,
        [Description("Door - If TimeZone Is")]
        If_Door_Tz_Mode          = 0x60,
        /// <summary>
        /// Two-door conditions run from 0x68 to 0x6D; their descriptions call the pair Door 1 and
        /// Door 2, matching DoorA and DoorB in the member names.
        /// </summary>
        [Description("Door - If Both Open")]
        If_Doors_Both_Open       = 0x68,
        [Description("Door - If Both Closed")]
        If_Doors_Both_Closed     = 0x69,
        [Description("Door - If Door 1 Open and Door 2 Closed")]
        If_DoorA_Open_DoorB_Closed = 0x6A,
        [Description("Door - If Both Unlocked")]
        If_Doors_Both_Unlocked   = 0x6B,
        [Description("Door - If Both Locked")]
        If_Doors_Both_Locked     = 0x6C,
        [Description("Door - If Door 1 Unlocked and Door 2 Locked")]
        If_DoorA_Unlocked_DoorB_Locked = 0x6D,

        [Description("Floor - If Floor Timezone Lockdown")]
        If_Floor_Tz_LockDown  = 0x78,
        [Description("Floor - If Floor Timezone Card")]
        If_Floor_Tz_Card      = 0x79,
        [Description("Floor - If Floor Timezone Unlock")]
        If_Floor_Tz_Unlock    = 0x7A,

        /// <summary>
        /// User role conditions take 0xA8 to 0xAC; as a byte, If_User_is_Manager is 171.
        /// </summary>
        [Description("User - Is Master")]
        If_User_is_Master     = 0xA8,
        [Description("User - Is Supervisor")]
        If_User_is_Supervisor = 0xA9,
        [Description("User - Is Security")]
        If_User_is_Security   = 0xAA,
        [Description("User - Is Manager")]
        If_User_is_Manager    = 0xAB,
        [Description("User - Is not Supervisor or Master")]
        If_User_is_Non_Manager   = 0xAC,

        [Description("No Condition")]
        No_Condition2 = 0xFF
    }
}
