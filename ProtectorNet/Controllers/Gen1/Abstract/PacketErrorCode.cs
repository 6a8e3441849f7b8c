/*
 * Byte-sized error codes for packet handling: Null_Error is 0, while None is a separate value, 6,
 * and 7–9 have no member.
 */
namespace ProtectorNet.Controllers.Gen1.Abstract
{
    public enum PacketErrorCode : byte
    {
        Null_Error = 0,
        WrongHeader_Error = 1,
        PacketTooBig_Error = 2,
        UnknowPacketType_Error = 3,
        Prelogin_NotRegisterdPanel_Reconnect_60s_Error = 4,
        Prelogin_SameIDExist_Reconnect_20s_Error = 5,
        None = 6,
        PacketEncrypted_Error = 10,
        PacketNotEncrypted_Error = 11,
        NumberOfDataByte_Error = 12,
        SessionNumber_Error = 13,
    };
}
