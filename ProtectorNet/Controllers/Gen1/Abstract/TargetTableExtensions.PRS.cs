/*
 * Translates a PRS master table identifier into the PRS protocol's target-table enum, covering
 * door, floor, input, output, action, card-mapping and panel tables in one switch. Like the
 * sibling overloads, it throws NotImplementedException for any value with no arm. A
 * PRSMasterTables member added later therefore fails at runtime until an arm for it is written
 * here.
 */
namespace ProtectorNet.Controllers.Gen1.Abstract;
using System;
public static partial class TargetTableExtensions
{
  /// <summary>
  /// Source names use underscores and targets don't. Device_CFG_Bundle_Table lands on
  /// DeviceConfigTable, Elevator_OTZ_Table on ElevatorOTZTable, and the input holiday target is
  /// spelled InputHolidayTimezoneTable with a lower-case z.
  /// </summary>
  public static PRSTargetTable ToTargetTable(this PRSMasterTables val)
    => val switch
    {
      PRSMasterTables.User_Table => PRSTargetTable.UserTable,
      PRSMasterTables.User_Floor_Table => PRSTargetTable.UserFloorTable,
      PRSMasterTables.User_TZ_Table => PRSTargetTable.UserTimeZoneTable,
      PRSMasterTables.User_HG_Table => PRSTargetTable.UserHolidayGroupTable,
      PRSMasterTables.User_HTZ_Table => PRSTargetTable.UserHolidayTimeZoneTable,
      PRSMasterTables.Device_CFG_Bundle_Table => PRSTargetTable.DeviceConfigTable,
      PRSMasterTables.Door_TZ_Table => PRSTargetTable.DoorTimeZoneTable,
      PRSMasterTables.Device_HG_Table => PRSTargetTable.DeviceHolidayGroupTable,
      PRSMasterTables.Door_HTZ_Table => PRSTargetTable.DoorHolidayTimeZoneTable,
      PRSMasterTables.Door_OTZ_Table => PRSTargetTable.DoorOTZTable,
      PRSMasterTables.Floor_TZ_Table => PRSTargetTable.FloorTimeZoneTable,
      PRSMasterTables.Floor_HTZ_Table => PRSTargetTable.FloorHolidayTimeZoneTable,
      PRSMasterTables.Elevator_OTZ_Table => PRSTargetTable.ElevatorOTZTable,
      PRSMasterTables.Input_TZ_Table => PRSTargetTable.InputTimeZoneTable,
      PRSMasterTables.Input_HTZ_Table => PRSTargetTable.InputHolidayTimezoneTable,
      PRSMasterTables.Output_TZ_Table => PRSTargetTable.OutputTimeZoneTable,
      PRSMasterTables.Output_HTZ_Table => PRSTargetTable.OutputHolidayTimeZoneTable,
      PRSMasterTables.Action_CFG_Table => PRSTargetTable.ActionConfigTable,
      PRSMasterTables.Card_Mapping_Table => PRSTargetTable.CardMappingTable,
      PRSMasterTables.Panel_CFG_Table => PRSTargetTable.PanelConfigTable,
      _ => throw new NotImplementedException($"PRSMasterTables {val} not mapped to a PRSTargetTable"),
    };
}
