/*
 * Names the door panel's configuration tables, one bit each from 1<<0 to 1<<13, so a set of tables
 * fits in one ushort with two bits spare. The enum lacks [Flags], so a combined value's ToString
 * prints the number, and ToTargetTable converts only single members.
 */
using System.ComponentModel;
namespace ProtectorNet.Controllers.Gen1.Abstract;
public enum DoorPanelTables:ushort {
  [Description("Door Holiday Time Zone Configuration Table")]
  DoorHolidayTimeZoneTable = 1 << 0,
  [Description("Door Time Zone Configuration Table")]
  DoorTimeZoneTable = 1 << 1,
  [Description("User Holiday Time Zone Configuration Table")]
  UserHolidayTimeZoneTable = 1 << 2,
  [Description("User Time Zone Configuration Table")]
  UserTimeZoneTable = 1 << 3,
  [Description("Door Holiday Group Configuration Table")]
  DoorHolidayGroupTable = 1 << 4,
  [Description("User Holiday Group Configuration Table")]
  UserHolidayGroupTable = 1 << 5,
  [Description("IO Configuration Table")]
  IOConfigTable = 1 << 6,
  [Description("Reader Configuration Table")]
  ReaderConfigTable = 1 << 7,
  [Description("Door Configuration Table")]
  DoorConfigTable = 1 << 8,
  [Description("User Name Configuration Table")]
  UserNameTable = 1 << 9,
  [Description("User Configuration Table")]
  UserTable = 1 << 10,
  [Description("Door OTR Time Zone Configuration Table")]
  DoorOTZTable = 1 << 11,
  [Description("Door Panel Configuration Table")]
  PanelConfigTable = 1 << 12,
  /// <summary>
  /// At 1&lt;&lt;13, which is 8192, this is the highest bit in use.
  /// </summary>
  [Description("Door Panel Card Mapping Table")]
  CardMappingTable = 1 << 13,
}
