/*
 * Enumerates nineteen parse result codes, numbered zero to eighteen, covering framing, JSON,
 * data-record and sequence failures plus one success value.
 */
namespace ProtectorNet.Lockset.Schlage.Common.DTO.Enums
{
    public enum EngageParseError
    {
        DataFramingError = 0,
        ErrorUnknown = 1,
        JSONFramingError = 2,
        JSONDataError = 3,
        JSONTokenBufferError = 4,
        PartialDataPacketError = 5,
        DataError_UserRecord = 6,
        DataError_DeleteUserRecord = 7,
        DataError_CredentialSchedule = 8,
        DataError_HolidaySchedule = 9,
        DataError_AutoUnlock = 10,
        DataError_LockConfiguration = 11,
        DataError_WifiConfiguration = 12,
        DataError_NVMWrite = 13,
        InvalidUserRecordSequenceError = 14,
        DataError_ReceivedBlockIsTooLarge = 15,
        NullBufferReceivedError = 16,
        /// <summary>
        /// Success sits at seventeen among the error codes, so a failure check must compare against
        /// this member rather than test for zero.
        /// </summary>
        ParseSuccessfull = 17,
        ParseMultiStepSequenceError = 18
    }
}
