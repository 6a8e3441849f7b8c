/*
 * Identifies the configuration tables a panel holds. PRSMasterTables gives each table its own bit,
 * so a set of tables fits in one int. The three TargetTable enums give each table a running number
 * for POE, PRS and POE elevator panels. Those numbers are implicit from 1, so inserting a member
 * shifts every later table.
 */
namespace ProtectorNet.Controllers.Gen1.Abstract
{
    /// <summary>
    /// PRSTargetTable value n matches bit n − 1 here, for example DoorTimeZoneTable = 7 and
    /// Door_TZ_Table = 0x40 = 1 &lt;&lt; 6; a set of tables is an OR such as User_Table |
    /// Door_TZ_Table = 0x41.
    /// </summary>
    public enum PRSMasterTables : int
    {
        User_Table = 0x1,
        User_Floor_Table = 0x2,
        User_TZ_Table = 0x4,
        User_HG_Table = 0x8,
        User_HTZ_Table = 0x10,
        Device_CFG_Bundle_Table = 0x20,
        Door_TZ_Table = 0x40,
        Device_HG_Table = 0x80,
        Door_HTZ_Table = 0x100,
        Door_OTZ_Table = 0x200,
        Floor_TZ_Table = 0x400,
        Floor_HTZ_Table = 0x800,
        Elevator_OTZ_Table = 0x1000,
        Input_TZ_Table = 0x2000,
        Input_HTZ_Table = 0x4000,
        Output_TZ_Table = 0x8000,
        Output_HTZ_Table = 0x10000,
        Action_CFG_Table = 0x20000,
        Card_Mapping_Table = 0x40000,
        NotUsed_20_Table = 0x80000,
        Panel_CFG_Table = 0x100000,
    }

    public enum POETargetTable : ushort
    {
        UserTable = 1,
        UserNameTable,
        UserTimeZoneTable,
        UserHolidayGroupTable,
        UserHolidayTimeZoneTable,
        DoorConfigTable,
        DoorTimeZoneTable,
        DoorHolidayGroupTable,
        DoorHolidayTimeZoneTable,
        DoorOTZTable,
        ReaderConfigTable,
        IOConfigTable,
        CardMappingTable,
        NotUsed14Table,
        PanelConfigTable,
        MacToPanelTable,
        VersionTable,
    }

    public enum PRSTargetTable : ushort
    {
        UserTable = 1,
        UserFloorTable,
        UserTimeZoneTable,
        UserHolidayGroupTable,
        UserHolidayTimeZoneTable,
        DeviceConfigTable,
        DoorTimeZoneTable,
        DeviceHolidayGroupTable,
        DoorHolidayTimeZoneTable,
        DoorOTZTable,
        FloorTimeZoneTable,
        FloorHolidayTimeZoneTable,
        ElevatorOTZTable,
        InputTimeZoneTable,
        InputHolidayTimezoneTable,
        OutputTimeZoneTable,
        OutputHolidayTimeZoneTable,
        ActionConfigTable,
        CardMappingTable,
        NotUsed20Table,
        PanelConfigTable,
        MacToPanelTable,
        VersionTable, //Only used to calculate table total
    }

    /// <summary>
    /// The same names carry different numbers across the three target enums; PanelConfigTable is 15
    /// for POE, 21 for PRS and 13 here, so convert between them by name, not by casting.
    /// </summary>
    public enum POEElevTargetTable : ushort
    {
        UserTable = 1,
        UserFloorTable,
        UserTimeZoneTable,
        UserHolidayGroupTable,
        UserHolidayTimeZoneTable,
        DeviceConfigTable,
        FloorTimeZoneTable,
        DeviceHolidayGroupTable,
        FloorHolidayTimeZoneTable,
        ElevatorOTZTable,
        DoorTimeZoneTable,
        DoorHolidayTimeZoneTable,
        PanelConfigTable,
        DoorOTZTable,
        InputTimeZoneTable,
        InputHolidayTimezoneTable,
        OutputTimeZoneTable,
        OutputHolidayTimeZoneTable,
        ActionConfigTable,
        NotUsed126Table,
        NotUsed127Table,
        MacToPanelTable,
        VersionTable,  //Only used to calculate table total
    }
}
