/*
 * Elevator panel tables, one bit each from 1<<0 to 1<<10. The order differs from DoorPanelTables,
 * so UserTable is 1 here but 1<<10 there.
 */
namespace ProtectorNet.Controllers.Gen1.Abstract;

public enum ElevatorPanelTables : ushort {
  UserTable                     = 1 << 0,
  UserFloorTable                = 1 << 1,
  UserTimeZoneTable             = 1 << 2,
  UserHolidayGroupTable         = 1 << 3,
  UserHolidayTimeZoneTable      = 1 << 4,
  DeviceConfigTable             = 1 << 5,
  FloorTimeZoneTable            = 1 << 6,
  FloorHolidayGroupTable        = 1 << 7,
  FloorHolidayTimeZoneTable     = 1 << 8,
  FloorOTZTable                 = 1 << 9,
  PanelConfigTable              = 1 << 10,
}
