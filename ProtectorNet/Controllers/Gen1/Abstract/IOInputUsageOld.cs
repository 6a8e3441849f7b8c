/*
 * Lists an older set of input usage codes, numbered 0x00 to 0x09 with Not_exist at 0x0F. Matching
 * usages carry different numbers than in IOInputUsage, e.g. Motion_Sensor is 0x04 here but
 * Door_Motion_Sensor is 0x05 there, so casting a value from one enum to the other changes its
 * meaning.
 */
using System.ComponentModel;
using ProtectorNet.CommonActors;

namespace ProtectorNet.Controllers.Gen1.Abstract;

public enum IOInputUsageOld
{
    [Description("Disabled")]
    [LabeledOnPanelAs("N/A")]
    Disable = 0x00,

    [Description("Request To Exit")]
    [LabeledOnPanelAs("Request To Exit")]
    Request_to_Exit = 0x01,

    [Description("Door Contact")]
    [LabeledOnPanelAs("Door Contact")]
    Door_Contact = 0x02,

    [Description("Door Opener To Exit")]
    [LabeledOnPanelAs("Door Opener")]
    Auto_Exit = 0x03,

    [Description("Motion Sensor")]
    Motion_Sensor = 0x04,

    [Description("Aux Input")]
    Aux_In = 0x05,

    [Description("Emergency Alarm")]
    Fire_Alarm = 0x06,

    [Description("External Alarm Status")]
    External_Alarm_Status = 0x07,

    [Description("Door Opener Require Card")]
    Auto_Door_Open_to_Enter = 0x08,

    [Description("Door Prevent Unlock")]
    Door_Forbid_to_Unlock = 0x09,

    [Description("Does Not Exist")]
    Not_exist = 0x0F
}
