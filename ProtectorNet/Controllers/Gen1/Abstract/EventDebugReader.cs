/*
 * Byte-sized reader debug codes, 0x00 to 0x04, for keypad entry, correct or wrong passwords,
 * special grants and unknown card formats.
 */
namespace ProtectorNet.Controllers.Gen1.Abstract
{
 public enum EventDebugReader : byte
 {
  EventDebugReaderKeypadNumber =                    0x00,
  EventDebugReaderCorrectPassword =                 0x01,
  EventDebugReaderWrongPassword =                   0x02,
  EventDebugReaderSpecialGrantAccess =              0x03,
  EventDebugReaderUnknownCardFormat =               0x04,
 }
}
