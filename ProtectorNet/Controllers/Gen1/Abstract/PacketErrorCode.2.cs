/*
 * Lists packet error codes stored as a byte; Null_Error takes 0x00, while None is 0x06 rather than
 * zero.
 */
namespace ProtectorNet.Controllers.Gen1.Abstract;

public enum PacketErrorCode : byte
{
    Null_Error = 0x00,
    WrongHeader_Error = 0x01,
    PacketTooBig_Error = 0x02,
    UnknowPacketType_Error = 0x03,
    LoginFirst_Error = 0x04,
    SameIDExist_Error = 0x05,
    None = 0x06,
}
