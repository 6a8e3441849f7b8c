/*
 * Byte-sized error codes for slave device packets, counting up from None = 0 to DevTypeMismatch =
 * 5.
 */
namespace ProtectorNet.Controllers;

public enum SlaveDevicePacketErrorCode : byte
{
    Slave_PacketError_None = 0,
    Slave_PacketError_TooShort,
    Slave_PacketError_BccMismatch,
    Slave_PacketError_DataLengthMismatch,
    Slave_PacketError_MsgIdMismatch,
    Slave_PacketError_DevTypeMismatch,
}
