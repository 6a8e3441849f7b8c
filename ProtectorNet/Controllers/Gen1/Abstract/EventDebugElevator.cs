/*
 * Byte-sized elevator floor debug codes, 0x00 to 0x05 with no gaps, for floor time zone mode
 * changes and floor unlocks or refusals with a card.
 */
namespace ProtectorNet.Controllers.Gen1.Abstract
{

  public enum EventDebugElevator : byte {
    EventDebugElevatorFloorTZStart =                      0x00,
    EventDebugElevatorFloorTZModeChanged =                0x01,
    EventDebugElevatorFloorHTZModeChanged =               0x02,
    EventDebugElevatorFloorOTZModeChanged =               0x03,
    EventDebugElevatorFloorFloorUnlockedWithCard =        0x04,
    EventDebugElevatorFloorFloorNotAllowedWithCard =      0x05,
  }
}
