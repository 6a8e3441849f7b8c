/*
 * Intel HEX record type codes for data, end of file, and the extended segment and extended linear
 * address records.
 */
namespace ProtectorNet.Controllers.LiveFirmwareUpdate
{
    public enum HexRecordType : byte
    {
        DATA_RECORD = 0x00,
        END_OF_FILE_RECORD = 0x01,
        EXT_SEG_ADDRESS_RECORD = 0x02,
        EXT_LIN_ADDRESS_RECORD = 0x04,
    }
}
