/*
 * Lists the conditions a panel action can test, stored as a single byte, and gives each one a
 * Description string. Values are grouped into bands by what they test: inputs from 1, outputs from
 * 40, doors from 88, floors from 120 and users from 168, with gaps between the bands.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.APIKeyHelpers;
using Newtonsoft.Json;
using LinqKit;
using ProtectorNet.Lang;
using ProtectorNet.StatusManager.Abstract.Enums;
using ProtectorNet.Alarm.Abstract.Enums;
using System.Text.Json.Serialization;
using System;
using ProtectorNet.Notifications.Abstract.Interfaces;
using ProtectorNet.Db.Alarm;
using ProtectorNet.Controllers.Gen1.Abstract.APIResponses;
using ProtectorNet.Auth.Abstract.Data;
using ProtectorNet.Auth.Abstract.Enums;
using ProtectorNet.Auth.Abstract;
using ModelBinderAttribute = ProtectorNet.ModelBinder.SupportsModelBindingAttribute;

namespace ProtectorNet.Db
{
    /// <summary>
    /// The "If" side of a Panel Action.
    /// </summary>
    public enum PanelActionCondition : byte
    {
        // NORMAL INPUT
        [Description("No Condition")]
        No_Condition = 0,
        /// <summary>
        /// The byte base type limits every member to values 0 through 255.
        /// </summary>
        [Description("Input - If On")]
        If_Input_On = 1,
        [Description("Input - If Off")]
        If_Input_Off = 2,
        [Description("Input - If On with TZ Allowed")]
        If_Input_On_With_Tz_Allowed = 3,
        [Description("Input - If Off with TZ Allowed")]
        If_Input_Off_With_Tz_Allowed = 4,

        // NORMAL OUTPUT
        [Description("Output - If On")]
        If_Output_On = 40,
        [Description("Output - If Off")]
        If_Output_Off = 41,

        //DOOR
        [Description("Door - If Any Open")]
        If_Door_Any_Open = 88,
        [Description("Door - If Open")]
        If_Door_Open = 89,
        [Description("Door - If Held Open")]
        If_Door_Held_Open = 90,
        [Description("Door - If Forced Open")]
        If_Door_Forced_Open = 91,
        [Description("Door - If Closed")]
        If_Door_Closed = 92,
        [Description("Door - If Unlocked")]
        If_Door_Unlocked = 93,
        [Description("Door - If Locked")]
        If_Door_Locked = 94,
        /// <summary>
        /// Door values stop at 95 here and resume at 104 for the conditions that compare two doors.
        /// </summary>
        [Description("Door - If TimeZone Is")]
        If_Door_Tz_Mode = 95,
        [Description("Door - If Both Open")]
        If_Doors_Both_Open = 104,
        [Description("Door - If Both Closed")]
        If_Doors_Both_Closed = 105,
        /// <summary>
        /// The Door 1 and Door 2 in the description correspond to DoorA and DoorB in the member
        /// name.
        /// </summary>
        [Description("Door - If Door 1 Open and Door 2 Closed")]
        If_DoorA_Open_DoorB_Closed = 106,
        [Description("Door - If Both Unlocked")]
        If_Doors_Both_Unlocked = 107,
        [Description("Door - If Both Locked")]
        If_Doors_Both_Locked = 108,
        [Description("Door - If Door 1 Unlocked and Door 2 Locked")]
        If_DoorA_Unlocked_DoorB_Locked = 109,

        //Floor
        [Description("Floor - If Floor Timezone Lockdown")]
        If_Floor_Tz_LockDown = 120,
        [Description("Floor - If Floor Timezone Card")]
        If_Floor_Tz_Card = 121,
        [Description("Floor - If Floor Timezone Unlock")]
        If_Floor_Tz_Unlock = 122,

        //User
        [Description("User - Is Master")]
        If_User_is_Master = 168,
        [Description("User - Is Supervisor")]
        If_User_is_Supervisor = 169,
        [Description("User - Is Security")]
        If_User_is_Security = 170,
        [Description("User - Is Manager")]
        If_User_is_Manager = 171,
        /// <summary>
        /// According to its Description, this matches a user who is neither supervisor nor master.
        /// </summary>
        [Description("User - Is not Supervisor or Master")]
        If_User_is_Non_Manager = 172,
        /// <summary>
        /// Both 0 and 255 carry the Description No Condition, so their display text alone cannot
        /// tell them apart; 255 is the largest value a byte holds.
        /// </summary>
        [Description("No Condition")]
        No_Condition2 = 255
    }
}
