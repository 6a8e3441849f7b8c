namespace ProtectorNet.Controllers.LiveFirmwareUpdate
{
    /// <summary>
    /// Codes are grouped in decimal tens. Ten to twelve are file open errors and 20–21 are format
    /// errors. Then come 30–32 for load size, 40 for a blank image and 50–52 for sector errors;
    /// 0x1E is 30 and 0x32 is 50.
    /// </summary>
    public enum HexErrorCode
    {
        // 공통에러 메시지
        NO_ERROR = 0x0000,

        // hex 파일 에러 (FE_HEX_FILE)
        HEX_FILE_OPEN_NOT_EXIST = 0x000A,
        HEX_FILE_OPEN_SIZE_ZERO = 0x000B,
        HEX_FILE_OPEN_ERROR = 0x000C,

        HEX_FILE_FORMAT_ERROR = 0x0014,
        HEX_FILE_DECODE_ERROR = 0x0015,

        // load data url & open etc (1E) ----------------------------------------------
        LOAD_DATA_LENGTH_TOO_BIG = 0x001E,
        LOAD_DATA_SIZE_ZERO = 0x001F,
        LOAD_DATA_SIZE_OUT_OF_RANGE = 0x0020,
        HEX_DATA_IMAGE_ALL_BLANK = 0x0028,

        // not loaded (32) ------------------------------------------------------------
        UPDATE_SECTOR_DATA_NO_HEX_FILE = 0x0032,

        // 시작 섹터가 유효하지 않음.
        UPDATE_SECTOR_DATA_START_SECTOR_OUT_OF_RANGE = 0x0033,

        // 해당 섹터가 유효하지 않음.
        UPDATE_SECTOR_DATA_LAST_SECTOR_OUT_OF_RANGE = 0x0034,
    }
}
