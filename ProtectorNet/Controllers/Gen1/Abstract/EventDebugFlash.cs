/*
 * Byte-sized flash debug codes; only 0x00, a buffer freed by timeout, exists.
 */
namespace ProtectorNet.Controllers.Gen1.Abstract
{

 public enum EventDebugFlash : byte
 {
  EventDebugFlashBufferSetFreeByTimeOut =           0x00,
 }
}
