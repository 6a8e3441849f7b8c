/*
 * Condition under which a POE panel input action runs, by the on/off state of an input or output.
 */
namespace ProtectorNet.Controllers.Gen1.Abstract
{
    /// <summary>
    /// Int-backed, but every value fits in a byte. Each condition is a base plus an index:
    /// If_On_Input_n is 0x01 + n, If_Off_Input_n is 0x09 + n, If_On_Output_n is 0x11 + n and
    /// If_Off_Output_n is 0x19 + n, so If_Off_Output_3 is 0x1c. Both 0x00 and 0xff are named
    /// No_Condition.
    /// </summary>
    public enum POEActionCondition : int
    {
        No_Condition                = 0x00,
        If_On_Input_0               = 0x01,
        If_On_Input_1               = 0x02,
        If_On_Input_2               = 0x03,
        If_On_Input_3               = 0x04,
        If_On_Input_4               = 0x05,
        If_On_Input_5               = 0x06,
        If_On_Input_6               = 0x07,
        If_On_Input_7               = 0x08,
        If_Off_Input_0              = 0x09,
        If_Off_Input_1              = 0x0a,
        If_Off_Input_2              = 0x0b,
        If_Off_Input_3              = 0x0c,
        If_Off_Input_4              = 0x0d,
        If_Off_Input_5              = 0x0e,
        If_Off_Input_6              = 0x0f,
        If_Off_Input_7              = 0x10,
        If_On_Output_0              = 0x11,
        If_On_Output_1              = 0x12,
        If_On_Output_2              = 0x13,
        If_On_Output_3              = 0x14,
        If_On_Output_4              = 0x15,
        If_On_Output_5              = 0x16,
        If_On_Output_6              = 0x17,
        If_On_Output_7              = 0x18,
        If_Off_Output_0             = 0x19,
        If_Off_Output_1             = 0x1a,
        If_Off_Output_2             = 0x1b,
        If_Off_Output_3             = 0x1c,
        If_Off_Output_4             = 0x1d,
        If_Off_Output_5             = 0x1e,
        If_Off_Output_6             = 0x1f,
        If_Off_Output_7             = 0x20,
        No_Condition2               = 0xff
    }
}
