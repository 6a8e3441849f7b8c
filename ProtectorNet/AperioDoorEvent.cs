/*
 * Codes for door reports, grouped by range: online and handle at 0 to 3, door state from 10,
 * tamper from 50, activator from 100.
 */
namespace ProtectorNet
{
  public enum AperioDoorEvent
  {
    DoorOffline = 0,
    DoorOnline = 1,
    DoorHandleNotUSed = 2,
    DoorHandleUsed = 3,
    DoorStateUnknown = 10, // 0x0000000A
    DoorStateNotUsed = 11, // 0x0000000B
    DoorStateUsed = 12, // 0x0000000C
    DoorTamperUnknown = 50, // 0x00000032
    DoorTamperNot = 51, // 0x00000033
    DoorTampered = 52, // 0x00000034
    DoorActivatorUnknown = 100, // 0x00000064
    DoorActivatorNotActive = 101, // 0x00000065
    DoorActivatorActive = 102, // 0x00000066
  }
}
