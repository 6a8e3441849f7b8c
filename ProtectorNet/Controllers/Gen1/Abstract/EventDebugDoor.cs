/*
 * Byte-sized door debug event codes, 0x00 to 0x06 with no gaps, for time zone, holiday, OTZ and
 * mode-source changes and denied exit requests.
 */
namespace ProtectorNet.Controllers.Gen1.Abstract
{

 public enum EventDebugDoor : byte
 {
  EventDebugDoorTZStart =                       0x00,
  EventDebugDoorTZModeChanged =                 0x01,
  EventDebugDoorHTZModeChanged =                0x02,
  EventDebugDoorOTZModeChanged =                0x03,
  EventDebugDoorModeSourceChanged =             0x04,
  EventDebugDoorCurrentDoorModeMain =           0x05,
  EventDebugDoorRequestToExitIsDenied =         0x06,
 }
}
