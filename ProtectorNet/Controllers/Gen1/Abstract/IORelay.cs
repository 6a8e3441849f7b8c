/*
 * Defines the labels of three relay outputs and two sets of relay usage codes, a current one and
 * an older one, each with display descriptions.
 */
using System.ComponentModel;

namespace ProtectorNet.Controllers.Gen1.Abstract;

/// <summary>
/// LockPower is zero, and Relay2 and Relay3 take 1 and 2 implicitly.
/// </summary>
public enum IORelayLabels
{
    [Description("Lock Power")]
    LockPower = 0,

    [Description("Output 2")]
    Relay2,

    [Description("Output 3")]
    Relay3
}

/// <summary>
/// Codes skip from 0x04 to 0x08 and then to 0x10, 0x12 and 0x20; casting a skipped number such as
/// 0x05 yields an enum value with no name.
/// </summary>
public enum IORelayUsage
{
    [Description("Disabled")]
    Disable = 0x00,

    [Description("Door Strike")]
    Door_Strike = 0x01,

    [Description("Secondary Door Strike")]
    Door_Strike_Secondary = 0x02,

    [Description("Door Opener")]
    Door_Opener = 0x03,

    [Description("Door Unlocked or Open")]
    Door_Unlocked_Or_Open = 0x04,

    [Description("External Buzzer")]
    Door_External_Buzzer = 0x08,

    [Description("Global Buzzer")]
    Door_Global_Buzzer = 0x09,

    [Description("Aux Output")]
    Aux_Out = 0x10,

    [Description("Elevator Floor")]
    Elevator_Floor = 0x12,

    [Description("Alarm Interface")]
    Alarm_Controller_Interface = 0x20,

    // The PRS panels' per-door outputs (ValidatePRS limits each per door).
    [Description("Door Lockout")]
    DoorLockout = 0x21,

    [Description("Counter")]
    Counter = 0x22,

    [Description("Latch Forgot")]
    LatchForgot = 0x23,

    [Description("Is Not Defined")]
    Not_defined = 0xFE,

    [Description("Does Not Exist")]
    Not_exist = 0xFF,

    // The names the third-generation panels use.
    None = Disable, Unused = Disable, NotApplicable = Not_exist, Door = Door_Strike,
    /// <summary>
    /// BackLight, OpenByReader and Custom start at 0x100, above every byte-sized code here; because
    /// the aliases above share values, Enum.GetName or ToString on 0x00 may return Disable, None or
    /// Unused.
    /// </summary>
    BackLight = 0x100, OpenByReader = 0x101, Custom = 0x102
}

/// <summary>
/// Older usage codes run from 0x00 to 0x07, with Not_exist at 0x0F. Several names match
/// IORelayUsage but with other numbers, e.g. Door_Opener is 0x02 here and 0x03 there.
/// </summary>
public enum IORelayUsageOld
{
    [Description("Disabled")]
    Disable = 0x00,

    [Description("Door Strike")]
    Door_Strike = 0x01,

    [Description("Door Opener")]
    Door_Opener = 0x02,

    [Description("External Buzzer")]
    External_Buzzer = 0x03,

    [Description("Alarm Interface")]
    Alarm_Interface = 0x04,

    [Description("Aux Output")]
    Aux_Out = 0x05,

    [Description("Secondary Door Strike")]
    Secondary_Door_Strike = 0x06,

    [Description("Door unlocked or open")]
    Door_Unlocked_Or_Open = 0x07,

    [Description("Does Not Exist")]
    Not_exist = 0x0F
}
