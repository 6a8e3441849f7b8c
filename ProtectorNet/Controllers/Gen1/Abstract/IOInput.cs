/*
 * Defines the usage codes an input can be configured with, and single-bit flags naming panel
 * configuration tables. Each usage has a Description, and the first four also carry a
 * LabeledOnPanelAs label.
 */
using System.ComponentModel;
using ProtectorNet.CommonActors;

namespace ProtectorNet.Controllers.Gen1.Abstract;

public enum IOInputUsage
{
    [Description("Disabled")]
    [LabeledOnPanelAs("N/A")]
    Disable = 0x00,

    [Description("Request To Exit")]
    [LabeledOnPanelAs("Request To Exit")]
    Door_Request_to_Exit = 0x01,

    [Description("Door Contact")]
    [LabeledOnPanelAs("Door Contact")]
    Door_Contact = 0x02,

    [Description("Door Opener To Exit")]
    [LabeledOnPanelAs("Door Opener")]
    Door_Auto_Open_to_Exit = 0x03,

    [Description("Door Opener Require Card")]
    Door_Auto_Open_to_Enter = 0x04,

    [Description("Motion Sensor")]
    Door_Motion_Sensor = 0x05,

    [Description("Prevent Unlock")]
    Door_Forbid_to_Unlock = 0x06,

    [Description("Aux Input")]
    Aux_In = 0x10,

    [Description("Elevator Button")]
    Elevator_Button = 0x11,

    [Description("External Alarm Status")]
    External_Alarm_Status = 0x21,

    [Description("Monitored Door Contact")]
    Monitored_Door_Contact = 0xFD,

    [Description("Is Not Defined")]
    Not_defined = 0xFE,

    [Description("Does Not Exist")]
    Not_exist = 0xFF,

    // The names the third-generation panels use.
    None = Disable, NotApplicable = Not_exist, DoorSensor = Door_Contact, ExitButton = Door_Request_to_Exit,
    /// <summary>
    /// Locker, Button and Any start at 0x100, above every other code here, so none collides with a
    /// one-byte value; the aliases above share values, so Enum.GetName on such a value may return
    /// either name.
    /// </summary>
    Locker = 0x100, Button = 0x101, Any = 0x102
}

/// <summary>
/// Each table is a distinct bit of a ushort, so tables can be OR-ed into one mask, e.g.
/// DeviceConfigTable | PanelConfigTable is 0x0420. By name, only the two device tables match
/// PRSMasterTables (0x20 and 0x80); InputTZTable is 0x1000 here but Input_TZ_Table is 0x2000 there.
/// </summary>
public enum IOPanelTables : ushort
{
    DeviceConfigTable = 0x0020,
    DeviceHolidayGroupTable = 0x0080,
    PanelConfigTable = 0x0400,
    InputTZTable = 0x1000,
    InputHTZTable = 0x2000,
    OutputTZTable = 0x4000,
    OutputHTZTable = 0x8000
}
