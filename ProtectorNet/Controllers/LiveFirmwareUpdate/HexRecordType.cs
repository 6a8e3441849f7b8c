/*
 * Each value is the record-type byte of a HEX line. Extended linear records supply the upper 16
 * address bits, and segment records supply a base that is multiplied by 16.
 */
namespace ProtectorNet.Controllers.LiveFirmwareUpdate;

/// <summary>
/// Record types defined in the Intel HEX file specification.
/// </summary>
public enum HexRecordType : byte
{
    DATA_RECORD = 0x00,

    END_OF_FILE_RECORD = 0x01,

    EXT_SEG_ADDRESS_RECORD = 0x02,

    EXT_LIN_ADDRESS_RECORD = 0x04,
}
