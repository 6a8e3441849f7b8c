/*
 * Maps an I/O-panel table identifier onto the elevator protocol's target-table enum, which the I/O
 * panel shares. Unmapped values throw NotImplementedException.
 */
namespace ProtectorNet.Controllers.Gen1.Abstract;
using System;
public static partial class TargetTableExtensions
{
  /// <summary>
  /// The short TZ and HTZ members map to the long-named InputTimeZoneTable,
  /// InputHolidayTimezoneTable, OutputTimeZoneTable and OutputHolidayTimeZoneTable targets.
  /// </summary>
  public static POEElevTargetTable ToTargetTable(this IOPanelTables val)
    => val switch
    {
      IOPanelTables.DeviceConfigTable => POEElevTargetTable.DeviceConfigTable,
      IOPanelTables.DeviceHolidayGroupTable => POEElevTargetTable.DeviceHolidayGroupTable,
      IOPanelTables.PanelConfigTable => POEElevTargetTable.PanelConfigTable,
      IOPanelTables.InputTZTable => POEElevTargetTable.InputTimeZoneTable,
      IOPanelTables.InputHTZTable => POEElevTargetTable.InputHolidayTimezoneTable,
      IOPanelTables.OutputTZTable => POEElevTargetTable.OutputTimeZoneTable,
      IOPanelTables.OutputHTZTable => POEElevTargetTable.OutputHolidayTimeZoneTable,
      _ => throw new NotImplementedException($"IOPanelTables {val} not mapped to a POEElevTargetTable"),
    };
}
