/*
 * Byte-sized debug event codes; only code 0x00 is defined.
 */
namespace ProtectorNet.Controllers.Gen1.Abstract
{

 public enum EventDebugDebug : byte
 {
  EventDebugDebug =                             0x00,
 }
}
