/*
 * Names parse outcomes, from framing and JSON errors to data errors for each section, such as user
 * records, schedules and configuration.
 */
namespace ProtectorNet.Lockset.Schlage.Common.DTO.Enums
{
    public enum EngageParseError
    {
        DataFramingError = 0x0,

        ErrorUnknown = 0x1,

        JSONFramingError = 0x2,

        JSONDataError = 0x3,

        JSONTokenBufferError = 0x4,

        PartialDataPacketError = 0x5,

        DataError_UserRecord = 0x6,

        DataError_DeleteUserRecord = 0x7,

        DataError_CredentialSchedule = 0x8,

        DataError_HolidaySchedule = 0x9,

        DataError_AutoUnlock = 0xA,

        DataError_LockConfiguration = 0xB,

        DataError_WifiConfiguration = 0xC,

        DataError_NVMWrite = 0xD,

        InvalidUserRecordSequenceError = 0xE,

        DataError_ReceivedBlockIsTooLarge = 0xF,

        NullBufferReceivedError = 0x10,

        /// <summary>
        /// Success is 0x11, not zero, so a zero value means DataFramingError rather than success.
        /// </summary>
        ParseSuccessfull = 0x11,

        ParseMultiStepSequenceError = 0x12,
    }
}
