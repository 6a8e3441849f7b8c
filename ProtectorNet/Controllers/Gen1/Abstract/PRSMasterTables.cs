/*
 * Names the PRS master tables as single-bit flags, one bit per table from 0x1 to 0x100000, so a
 * set of tables can be OR-ed into one int mask. For example, User_Table | Panel_CFG_Table gives
 * 0x100001.
 */
namespace ProtectorNet.Controllers.Gen1.Abstract;

public enum PRSMasterTables
{
    User_Table = 0x00000001,
    User_Floor_Table = 0x00000002,
    User_TZ_Table = 0x00000004,
    User_HG_Table = 0x00000008,
    User_HTZ_Table = 0x00000010,
    Device_CFG_Bundle_Table = 0x00000020,
    Door_TZ_Table = 0x00000040,
    Device_HG_Table = 0x00000080,
    Door_HTZ_Table = 0x00000100,
    Door_OTZ_Table = 0x00000200,
    Floor_TZ_Table = 0x00000400,
    Floor_HTZ_Table = 0x00000800,
    Elevator_OTZ_Table = 0x00001000,
    Input_TZ_Table = 0x00002000,
    Input_HTZ_Table = 0x00004000,
    Output_TZ_Table = 0x00008000,
    Output_HTZ_Table = 0x00010000,
    Action_CFG_Table = 0x00020000,
    /// <summary>
    /// Bits 0x40000 and 0x80000 are held by NotUsed entries, keeping Panel_CFG_Table on 0x100000.
    /// </summary>
    NotUsed_19_Table = 0x00040000,
    NotUsed_20_Table = 0x00080000,
    Panel_CFG_Table = 0x00100000
}
