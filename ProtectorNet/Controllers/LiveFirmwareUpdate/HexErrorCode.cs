/*
 * Hex update error codes are grouped by tens: 10s for opening the file, 20s for parsing, 30s for
 * load sizes, 40 for a blank image and 50s for sector updates. NO_ERROR is 0.
 */
namespace ProtectorNet.Controllers.LiveFirmwareUpdate;

public enum HexErrorCode
{
    NO_ERROR = 0,

    HEX_FILE_OPEN_NOT_EXIST = 10,

    HEX_FILE_OPEN_SIZE_ZERO = 11,

    HEX_FILE_OPEN_ERROR = 12,

    HEX_FILE_FORMAT_ERROR = 20,

    HEX_FILE_DECODE_ERROR = 21,

    LOAD_DATA_LENGTH_TOO_BIG = 30,

    LOAD_DATA_SIZE_ZERO = 31,

    LOAD_DATA_SIZE_OUT_OF_RANGE = 32,

    HEX_DATA_IMAGE_ALL_BLANK = 40,

    UPDATE_SECTOR_DATA_NO_HEX_FILE = 50,

    UPDATE_SECTOR_DATA_START_SECTOR_OUT_OF_RANGE = 51,

    UPDATE_SECTOR_DATA_LAST_SECTOR_OUT_OF_RANGE = 52,
}
