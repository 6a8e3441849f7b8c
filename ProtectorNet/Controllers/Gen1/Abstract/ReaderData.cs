/*
 * Byte codes for unencrypted reader data (0) and unencrypted keypad data (1).
 */
namespace ProtectorNet.Controllers.Gen1.Abstract
{
    public enum ReaderData : byte
    {
        NotEncrypted            = 0x00,
        NotEncryptedKeypad      = 0x01,
    }
}
