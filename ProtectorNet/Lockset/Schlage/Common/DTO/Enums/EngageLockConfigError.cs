/*
 * Names the lock configuration fields that can fail, numbered without gaps from 0x1 to 0x1A, which
 * makes 26 members.
 */
namespace ProtectorNet.Lockset.Schlage.Common.DTO.Enums
{
    /// <summary>
    /// No member is 0, so an uninitialised value of this type matches no field.
    /// </summary>
    public enum EngageLockConfigError
    {
        RelockDelay = 0x1,
        DoorPropDetectDelay = 0x2,
        ADARelockDelay = 0x3,
        LockFunction = 0x4,
        BatteryFailureMode = 0x5,
        CommLossFailMode = 0x6,
        DaysToAutoPurge = 0x7,
        ChangeBitsToCache = 0x8,
        CacheBitsToStore = 0x9,
        LockMode = 0xA,
        LockName = 0xB,
        SectorNoTour = 0xC,
        CredentialSector = 0xD,
        DecisionMode = 0xE,
        HeartbeatTime = 0xF,
        NumberOfRetries = 0x10,
        SequenceDelay = 0x11,
        FirstDelay = 0x12,
        TamperOpenAction = 0x13,
        WifiDBDownloadRetryTime = 0x14,
        WifiDBDownloadRetryCount = 0x15,
        IPBLongPress = 0x16,
        LockId = 0x17,
        GroupId = 0x18,
        GroupElementsInArray = 0x19,
        PinLength = 0x1A
    }
}
