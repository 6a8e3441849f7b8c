/*
 * Names the audit event codes as 16-bit values, because the enum is backed by ushort. Codes come
 * in blocks that share a high byte, such as battery at 0x100, lock configuration at 0x400, state
 * and access at 0x500, database at 0x600, door hardware at 0x700 and overrides at 0xF00. Casting a
 * received number to this type succeeds even when no member matches, so callers must handle
 * unnamed values.
 */
namespace ProtectorNet.Lockset.Schlage.Common.DTO.Enums
{
    public enum EngageAuditType : ushort
    {
        /// <summary>
        /// Zero is a named member, so default(EngageAuditType) reads as UserId rather than as no
        /// value.
        /// </summary>
        UserId = 0x0,
        BatteryLow = 0x100,
        BatteryCritical = 0x101,
        BatteryLevel = 0x102,
        PowerSource = 0x180,
        PowerVoltage = 0x181,
        BluetoothConnectedToApp = 0x200,
        BluetoothDisconnectFromApp = 0x208,
        ReaderInvalidConfig = 0x300,
        ReaderNoTourNotSupported = 0x301,
        ReaderConfiguredNoTour = 0x302,
        UnpairedReaderDetected = 0x303,
        LockConfigUpdated = 0x400,
        LockConfigValidationError = 0x401,
        LockConfigConstructionMode = 0x402,
        LockConfigASMKeyUpdated = 0x403,
        Lockdown = 0x500,
        LockdownCanceled = 0x501,
        Passage = 0x502,
        Secured = 0x503,
        TogglePassage = 0x504,
        ToggleSecured = 0x505,
        DeleteWithAlarm = 0x506,
        PassThrough = 0x507,
        AccessOutsideTimeZone = 0x508,
        AccessOutsideActivationDate = 0x509,
        AccessOutsideExpirationDate = 0x50A,
        AccessCardTypeUnknown = 0x50B,
        AccessWhileInRestSecure = 0x50C,
        AccessWhileInLockout = 0x50D,
        AccessByOneTimeUser = 0x50E,
        StateChangeRestToSecure = 0x50F,
        StateChangeRestToPassage = 0x510,
        StateChangeSecureToRest = 0x511,
        StateChangePassageToRest = 0x512,
        FreezePassage = 0x513,
        FreezeSecured = 0x514,
        PrivacySecureOn = 0x515,
        PrivacySecureOff = 0x516,
        AutoUnlockEvent = 0x517,
        HolidayEvent = 0x518,
        DogOnNextExit = 0x519,
        FreezeDogOnNextExit = 0x51A,
        DoubleTapPassage = 0x51B,
        DoubleTapSecured = 0x51C,
        /// <summary>
        /// Access denial codes start at 0x540, which leaves 0x51D to 0x53F without names.
        /// </summary>
        AccessDenied = 0x540,
        AccessBlocked = 0x541,
        DatabaseError = 0x600,
        DBUpdateComplete = 0x601,
        AuditUploadTrig = 0x602,
        DBPresortResult = 0x603,
        DBCorrupt = 0x604,
        AuditBufferOverrun = 0x605,
        DBPartialUpload = 0x606,
        DBPartialUploadFault = 0x607,
        DBPartialUpdateCount = 0x608,
        DBPartialUpdateStatus = 0x609,
        ForcedDoor = 0x700,
        ProppedDoor = 0x701,
        Tamper = 0x702,
        DPSTamper = 0x703,
        REXTrigger = 0x704,
        DPSCommFail = 0x705,
        StuckTamper = 0x706,
        DBoltExtended = 0x707,
        DBoltRetracted = 0x708,
        LBExtended = 0x709,
        LBRetracted = 0x70A,
        IPB = 0x70B,
        MotorTransitionFailure = 0x70C,
        DogOnNextExitFailure = 0x70D,
        DPSNoLatchExtended = 0x70E,
        TempSensor = 0x70F,
        LightSensor = 0x710,
        RXLXFailure = 0x711,
        RemoteReleaseTrig = 0x712,
        ReaderTamper = 0x713,
        AuxEnabled = 0x714,
        AuxDisabled = 0x715,
        AlarmEnabled = 0x716,
        AlarmDisabled = 0x717,
        ReqToEnterSwitch = 0x718,
        IPBStuck = 0x719,
        AuxInputTriggered = 0x71A,
        TamperCleared = 0x71B,
        /// <summary>
        /// Numbering jumps from 0x71B to 0x720 here, and the values between have no names.
        /// </summary>
        KeypadLockout = 0x720,
        DoorOpen = 0x721,
        DoorClosed = 0x722,
        LockProgranned = 0x800,
        LockFactoryReset = 0x801,
        LockFWUpdate = 0x802,
        LockImageInvalid = 0x803,
        LockImageIncompatible = 0x804,
        ParseError = 0x900,
        ParseIgnoredData = 0x901,
        /// <summary>
        /// Time events sit at 0xA00 to 0xA02, and there is no 0xB00 block.
        /// </summary>
        DSTChangedTime = 0xA00,
        RTCError = 0xA01,
        TimeChange = 0xA02,
        SleepCurrent = 0xC00,
        SleepCurrentWithBLE = 0xC01,
        MotorCurrent = 0xC02,
        ReaderCurrent = 0xC04,
        PoweredOutputCurrent = 0xC05,
        ReaderCurrentFault = 0xC06,
        PoweredOutputFail = 0xC07,
        IBITResult = 0xD00,
        IB_COMM = 0xD01,
        POST_RESULT = 0xD02,
        RDR_FALSE_DETECT = 0xD03,
        RDR_PWR_MODE = 0xD04,
        RDR_STATE = 0xD05,
        N_SAMPLES = 0xD06,
        DELTA = 0xD07,
        OLD_FALSE_DETECT = 0xD08,
        NEW_FALSE_DETECT = 0xD09,
        BASELINE_UPPER = 0xD0A,
        BASELINE_LOWER = 0xD0B,
        IB_ERROR = 0xD0C,
        READER_RESET = 0xD0D,
        ResetDiagnostics = 0xE01,
        JumpStartDetected = 0xE40,
        /// <summary>
        /// Override events occupy 0xF00 to 0xF06, one member each for passage, secure, momentary
        /// unlock, holiday rest, both freezes and timed unlock.
        /// </summary>
        OverridePassage = 0xF00,
        OverrideSecure = 0xF01,
        OverrideMomentaryUnlock = 0xF02,
        OverrideHolidayRest = 0xF03,
        OverrideFreezeSecure = 0xF04,
        OverrideFreezePassage = 0xF05,
        OverrideTimedUnlock = 0xF06,
        /// <summary>
        /// These five codes are named after a bit length and four 16-bit bit ranges, lowest first.
        /// The slices cover bits 0 to 63, each range fitting one ushort. 0x1304 is the largest
        /// member, well under the ushort limit of 0xFFFF.
        /// </summary>
        CredNotInDBBitLength = 0x1300,
        CredNotInDBBits15To0 = 0x1301,
        CredNotInDBBits31To16 = 0x1302,
        CredNotInDBBits47To32 = 0x1303,
        CredNotInDBBits63To48 = 0x1304
    }
}
