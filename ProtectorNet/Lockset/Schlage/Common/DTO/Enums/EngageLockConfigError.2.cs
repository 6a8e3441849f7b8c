/*
 * Enumerates twenty-six lock configuration error codes, one per configurable setting, numbered
 * consecutively from one through twenty-six.
 */
namespace ProtectorNet.Lockset.Schlage.Common.DTO.Enums
{
    public enum EngageLockConfigError
    {
        /// <summary>
        /// Numbering starts at one, so the default value zero names no setting, and casting an
        /// unlisted integer yields an unnamed value rather than an error.
        /// </summary>
        RelockDelay = 1,
        DoorPropDetectDelay = 2,
        ADARelockDelay = 3,
        LockFunction = 4,
        BatteryFailureMode = 5,
        CommLossFailMode = 6,
        DaysToAutoPurge = 7,
        ChangeBitsToCache = 8,
        CacheBitsToStore = 9,
        LockMode = 10,
        LockName = 11,
        SectorNoTour = 12,
        CredentialSector = 13,
        DecisionMode = 14,
        HeartbeatTime = 15,
        NumberOfRetries = 16,
        SequenceDelay = 17,
        FirstDelay = 18,
        TamperOpenAction = 19,
        WifiDBDownloadRetryTime = 20,
        WifiDBDownloadRetryCount = 21,
        IPBLongPress = 22,
        LockId = 23,
        GroupId = 24,
        GroupElementsInArray = 25,
        PinLength = 26
    }
}
