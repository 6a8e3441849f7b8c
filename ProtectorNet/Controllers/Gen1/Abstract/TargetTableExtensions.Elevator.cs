/*
 * Maps an elevator-panel table identifier to its member in the elevator protocol's target-table
 * enum. Any value without an arm, including combined bits, throws NotImplementedException.
 */
namespace ProtectorNet.Controllers.Gen1.Abstract;
using System;
public static partial class TargetTableExtensions
{
  /// <summary>
  /// Most members map to the same name, but FloorHolidayGroupTable goes to DeviceHolidayGroupTable
  /// and FloorOTZTable goes to DoorOTZTable. Those two pairings are not by name, so a rename on
  /// either side does not carry them along.
  /// </summary>
  public static POEElevTargetTable ToTargetTable(this ElevatorPanelTables val)
    => val switch
    {
      ElevatorPanelTables.UserTable => POEElevTargetTable.UserTable,
      ElevatorPanelTables.UserFloorTable => POEElevTargetTable.UserFloorTable,
      ElevatorPanelTables.UserTimeZoneTable => POEElevTargetTable.UserTimeZoneTable,
      ElevatorPanelTables.UserHolidayGroupTable => POEElevTargetTable.UserHolidayGroupTable,
      ElevatorPanelTables.UserHolidayTimeZoneTable => POEElevTargetTable.UserHolidayTimeZoneTable,
      ElevatorPanelTables.DeviceConfigTable => POEElevTargetTable.DeviceConfigTable,
      ElevatorPanelTables.FloorTimeZoneTable => POEElevTargetTable.FloorTimeZoneTable,
      ElevatorPanelTables.FloorHolidayGroupTable => POEElevTargetTable.DeviceHolidayGroupTable,
      ElevatorPanelTables.FloorHolidayTimeZoneTable => POEElevTargetTable.FloorHolidayTimeZoneTable,
      ElevatorPanelTables.FloorOTZTable => POEElevTargetTable.DoorOTZTable,
      ElevatorPanelTables.PanelConfigTable => POEElevTargetTable.PanelConfigTable,
      _ => throw new NotImplementedException($"ElevatorPanelTables {val} not mapped to a POEElevTargetTable"),
    };
}
