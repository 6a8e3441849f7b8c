/*
 * Converts one door-panel table identifier into the matching member of the door protocol's
 * target-table enum. The class is partial, and the elevator, I/O and PRS converters share its
 * name, so the receiver's enum type picks which ToTargetTable overload runs.
 */
namespace ProtectorNet.Controllers.Gen1.Abstract;
using System;
public static partial class TargetTableExtensions
{
  /// <summary>
  /// Only single members map. A combined set such as DoorTimeZoneTable | UserTable (0x402) falls to
  /// the default arm and throws NotImplementedException.
  /// </summary>
  public static POETargetTable ToTargetTable(this DoorPanelTables val)
    => val switch
    {
      DoorPanelTables.DoorHolidayTimeZoneTable => POETargetTable.DoorHolidayTimeZoneTable,
      DoorPanelTables.DoorTimeZoneTable => POETargetTable.DoorTimeZoneTable,
      DoorPanelTables.UserHolidayTimeZoneTable => POETargetTable.UserHolidayTimeZoneTable,
      DoorPanelTables.UserTimeZoneTable => POETargetTable.UserTimeZoneTable,
      DoorPanelTables.DoorHolidayGroupTable => POETargetTable.DoorHolidayGroupTable,
      DoorPanelTables.UserHolidayGroupTable => POETargetTable.UserHolidayGroupTable,
      DoorPanelTables.IOConfigTable => POETargetTable.IOConfigTable,
      DoorPanelTables.ReaderConfigTable => POETargetTable.ReaderConfigTable,
      DoorPanelTables.DoorConfigTable => POETargetTable.DoorConfigTable,
      DoorPanelTables.UserNameTable => POETargetTable.UserNameTable,
      DoorPanelTables.UserTable => POETargetTable.UserTable,
      DoorPanelTables.DoorOTZTable => POETargetTable.DoorOTZTable,
      DoorPanelTables.PanelConfigTable => POETargetTable.PanelConfigTable,
      DoorPanelTables.CardMappingTable => POETargetTable.CardMappingTable,
      _ => throw new NotImplementedException($"DoorPanelTable {val} not mapped to a POETargetTable"),
    };
}
