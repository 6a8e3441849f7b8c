/*
 * Declares the numeric codes and bit masks that the Gen1 controller code uses for event categories
 * and sub-codes, panel configuration tables, encryption modes, card formats, door states and door
 * time-zone modes. Each enum fixes its own underlying type (byte, int or ushort) and mostly
 * explicit values, so a member's number is what matters and must not be renumbered.
 * EventDeviceType names categories, and the per-category enums reuse small numbers independently,
 * so one raw sub-code reads differently depending on which enum it is cast to. Display text comes
 * from System.ComponentModel's DescriptionAttribute, and DoorTimeZoneMode also carries
 * MappedToColor attributes from ProtectorNet.CommonActors.
 */
using ProtectorNet.CommonActors;
using System;
using System.ComponentModel;

namespace ProtectorNet.Controllers.Gen1.Abstract
{
    /// <summary>
    /// Byte-backed with contiguous values 0 to 3; casting a raw byte outside that range still
    /// succeeds in C# and yields an unnamed value, so only Enum.IsDefined tells a listed code from
    /// any other.
    /// </summary>
    public enum EventInternalCounter : byte
    {
        EventInternalCounterValueSet = 0,
        EventInternalCounterIncreased = 1,
        EventInternalCounterDecreased = 2,
        EventInternalCounterActionTriggered = 3,
    }

    /// <summary>
    /// Int-backed, unlike most sub-code enums here, and numbered in separate groups (0-7, 10-17,
    /// 20-26, 70-75, 100-110, 255); numbers in the gaps, such as 8 or 50, match no member.
    /// </summary>
    public enum EventDeviceType : int
    {
        EventDeviceDebugPanel = 0,
        EventDeviceDebugDoor = 1,
        EventDeviceDebugReader = 2,
        EventDeviceDebugUser = 3,
        EventDeviceDebugFlash = 4,
        EventDeviceDebugAperio = 5,
        EventDeviceDebugElevator = 6,
        EventDeviceDebugIO = 7,

        /// <summary>
        /// Card reader indexes 0 to 7 sit at 10 plus the index, so reader 3 is 13 and reader 7 is
        /// 17.
        /// </summary>
        EventDeviceDebugCardReader0 = 10,
        EventDeviceDebugCardReader1 = 11,
        EventDeviceDebugCardReader2 = 12,
        EventDeviceDebugCardReader3 = 13,
        EventDeviceDebugCardReader4 = 14,
        EventDeviceDebugCardReader5 = 15,
        EventDeviceDebugCardReader6 = 16,
        EventDeviceDebugCardReader7 = 17,

        EventDeviceDebugDebug = 20,
        EventDevicePanel = 21,
        EventDeviceDoor = 22,
        EventDeviceReader = 23,
        EventDeviceAperio = 24,
        EventDeviceInput = 25,
        EventDeviceRelay = 26,

        EventDeviceFloor = 70,
        EventDeviceDoorReaderOutside = 71,
        EventDeviceDoorReaderInside = 72,
        EventDeviceElevatorReader = 73,
        EventDeviceStandAloneReader = 74,
        EventDeviceInternalCounter = 75,

        EventDeviceSpecial_FloorUnlockedWithCard = 100,
        EventDeviceSpecial_FloorNotAllowedWithCard = 101,
        EventDeviceSpecial_DoorApbNewUserLocation = 110,

        /// <summary>
        /// 255 is the largest byte value, so it still fits if the category arrives as a single
        /// byte.
        /// </summary>
        BAD_DATA = 255,
    }

    public enum EventInput : byte
    {
        EventInputChanged = 0
    }

    /// <summary>
    /// Int-backed with contiguous values 0 to 3, like EventDebugAperio further down.
    /// </summary>
    public enum EventAperio : int
    {
        StateEvent = 0,
        DoorEvent = 1,
        LockEvent = 2,
        VersionEvent = 3
    }

    /// <summary>
    /// Holds values 0 to 14, which match EventReader's first fifteen members by number and name
    /// except member 5, spelled Temperately here and Temporally there; a cast between the two enums
    /// keeps the number, not the name.
    /// </summary>
    public enum EventReaderOld : byte
    {
        EventReaderCardInvalid = 0,
        EventReaderCardValid = 1,
        EventReaderWrongTimeZone = 2,
        EventReaderNoPrivilege = 3,
        EventReaderPinIncorrect = 4,
        EventReaderKeypadBlockedTemperately = 5,
        EventReaderCardStartWorkingDateInvalid = 6,
        EventReaderCardLastWorkingDateInvalid = 7,
        EventReaderCardMaster = 8,
        EventReaderCardExpectPin = 9,
        EventReaderCardPinValid = 10,
        EventReaderCardFirstFirstCardInPrivilege = 11,
        EventReaderCardTripleSwipe = 12,
        EventReaderTripleSwipeAction = 13,
        EventReaderCardWrongSecurityLevel = 14
    }

    /// <summary>
    /// Extends the older reader codes with 15 to 23 and 30 to 31; codes 24 to 29 are not defined,
    /// so a raw 25 casts to an unnamed value.
    /// </summary>
    public enum EventReader : byte
    {
        EventReaderCardInvalid = 0,
        EventReaderCardValid = 1,
        EventReaderWrongTimeZone = 2,
        EventReaderNoPrivilege = 3,
        EventReaderPinIncorrect = 4,
        EventReaderKeypadBlockedTemporally = 5,
        EventReaderCardStartWorkingDateInvalid = 6,
        EventReaderCardLastWorkingDateInvalid = 7,
        EventReaderCardMaster = 8,
        EventReaderCardExpectPin = 9,
        EventReaderCardPinValid = 10,
        EventReaderCardFirstFirstCardInPrivilege = 11,
        EventReaderCardTripleSwipe = 12,
        EventReaderTripleSwipeAction = 13,
        EventReaderCardWrongSecurityLevel = 14,
        EventReaderUserActionTriggered = 15,
        EventReaderUserActionInfo = 16,
        EventReaderUserActionDenied = 17,
        EventReaderApbViolatedNotAllowed = 18,
        EventReaderApbViolatedButAllowed = 19,
        EventReaderDoorBannedFromUnlocking = 20,
        EventReaderCardMasterFirstFirstCardInPrivilege = 21,
        EventReaderReaderActionInfo = 22,
        EventReaderStatusReport = 23,
        EventReaderLockedCardFormat = 30,
        EventReaderUnknownCardFormat = 31,
    }

    /// <summary>
    /// Groups are 0-4, 20-24, 60-71 and 80-83, with 69 and 70 left out of the third group; the
    /// 90-94 group has the same names as EventDebugDoor 0 to 4, offset by 90, so
    /// EventDoorTZModeChanged is 91 where EventDebugDoorTZModeChanged is 1.
    /// </summary>
    public enum EventDoor : byte
    {
        EventDoorOpen = 0,
        EventDoorForcedOpen = 1,
        EventDoorHeldOpen = 2,
        EventDoorClosed = 3,
        EventDoorForcedOpenEnded = 4,

        EventDoorLocked = 20,
        EventDoorUnlocked = 21,
        EventDoorHandicapOpenRelayOn = 22,
        EventDoorHandicapOpenRelayOff = 23,
        EventDoorUnlockedOrOpenRelayChanged = 24,

        EventDoorExitButton = 60,
        EventDoorDoorContact = 61,
        EventDoorAutoDoorOpenToExitButton = 62,
        EventDoorMotion = 63,
        EventDoorAutoDoorOpenToEnterButton = 64,
        EventDoorTzModeOverrideEnabled = 65,
        EventDoorTzModeOverrideDisabled = 66,
        EventDoorTzModeOverrideEnabledWithAutoResume = 67,
        EventDoorTzModeOverrideEnabled2 = 68,
        EventDoorForbidToUnlockInput = 71,

        EventDoorSecurityLevelChanged = 80,
        EventDoorSecurityLevelMultiChanged = 81,
        EventDoorSecurityLevelReverted = 82,
        EventDoorSecurityLevelMultiReverted = 83,

        EventDoorTZStarted = 90,
        EventDoorTZModeChanged = 91,
        EventDoorHTZModeChanged = 92,
        EventDoorOTZModeChanged = 93,
        EventDoorModeSourceChanged = 94,
    }

    /// <summary>
    /// Values 60 and 61 repeat the numbers of EventDoorExitButton and EventDoorDoorContact, so a
    /// raw 60 means a panel exit button only when cast to this enum.
    /// </summary>
    public enum EventPanel : byte
    {
        EventPanelStart = 0,
        EventPanelSystemPowerStatus = 1,
        EventPanelBatteryStatus = 2,
        EventPanelFirmwareUpdateMode = 3,
        EventPanelCover = 4,
        EventPanelEmergencyAlarmInputChanged = 5,
        EventPanelAuxInputChanged = 6,
        EventPanelEmergencyAlarmStatusChanged = 7,
        EventPanelExternalAlarmStatusInputChanged = 8,
        EventPanelRelayStatusChanged = 9,
        EventPanelSlaveDeviceOnlineStatusChanged = 10,
        EventPanelSlaveDeviceCover = 11,
        EventPanelSlaveDevicePacketError = 12,
        /// <summary>
        /// Numbering jumps from 12 to 20, so 13 to 19 are not defined.
        /// </summary>
        EventPanelActionStarted = 20,
        EventPanelActionFinished = 21,
        EventPanelOnceADayAction = 22,
        EventPanelCoverOpenAction = 23,
        EventPanelCoverClosedAction = 24,

        EventPanelDoorExitButton = 60,
        EventPanelDoorDoorContact = 61,
        EventPanelReport = 65,
    }

    public enum EventDebugPanel : byte
    {
        EventDebugPanelStart = 0,
        EventDebugPanelEnd = 1,
        EventDebugPanelCover = 2,
        EventDebugPanelServerCommandReceived = 3,
        EventDebugPanelBatteryInfo = 4,

        /// <summary>
        /// Written as 10 plus an offset, these are compile-time constants 10 to 14: relay entries
        /// take 10 to 12 and input entries 13 and 14.
        /// </summary>
        EventDebugPanelRelayTZModeChanged = 10 + 0,
        EventDebugPanelRelayHTZModeChanged = 10 + 1,
        EventDebugPanelRelayTZModeChangedByAction = 10 + 2,
        EventDebugPanelInputTZModeChanged = 10 + 3,
        EventDebugPanelInputHTZModeChanged = 10 + 4,
    }

    public enum EventDebugDebug : byte
    {
        EventDebugDebug = 0,
    }

    public enum EventDebugFlash : byte
    {
        EventDebugFlashBufferSetFreeByTimeOut = 0,
    }

    public enum EventDebugReader : byte
    {
        EventDebugReaderKeypadNumber = 0,
        EventDebugReaderCorrectPassword = 1,
        EventDebugReaderWrongPassword = 2,
        EventDebugReaderSpecialGrantAccess = 3,
        EventDebugReaderUnknownCardFormat = 4
    }

    /// <summary>
    /// No explicit values, so ResetDoorMode is 0 and SetDoorModeUnlock is 1; reordering or
    /// inserting members changes these numbers.
    /// </summary>
    public enum EventDebugAperio : int
    {
       ResetDoorMode,
       SetDoorModeUnlock
    }

    public enum EventDebugDoor : byte
    {
        EventDebugDoorTZStart = 0,
        EventDebugDoorTZModeChanged = 1,
        EventDebugDoorHTZModeChanged = 2,
        EventDebugDoorOTZModeChanged = 3,
        EventDebugDoorModeSourceChanged = 4,
        EventDebugDoorCurrentDoorModeMain = 5,
        EventDebugDoorRequestToExitIsDenied = 6,
    }

    public enum EventDebugElevator : byte
    {
        EventDebugElevatorFloorTZStart = 0,
        EventDebugElevatorFloorTZModeChanged = 1,
        EventDebugElevatorFloorHTZModeChanged = 2,
        EventDebugElevatorFloorOTZModeChanged = 3,
        EventDebugElevatorFloorFloorUnlockedWithCard = 4,
        EventDebugElevatorFloorFloorNotAllowedWithCard = 5,
    }

    public enum EventDebugUser : byte
    {
        EventDebugUserIsMaster = 0,
        EventDebugUserHolidayGroupIndex = 1,
        EventDebugUserTimeZoneMode = 2,
        EventDebugUserHolidayTimeZoneMode = 3,
        EventDebugUserExpectingPin = 4,
        EventDebugUserStartWorkingDateViolation = 5,
        EventDebugUserLastWorkingDateViolation = 6,
        EventDebugUserTimeZoneIndex = 7,
    }

    /// <summary>
    /// Each door owns one bit, door n at 1 &lt;&lt; n, so Door0 | Door2 equals 5 and all eight
    /// doors equal 0xFF; there is no zero member, so an empty set is (DoorFlag)0 and prints as "0".
    /// </summary>
    [Flags]
    public enum DoorFlag
    {
        Door0 = 1 << 0, //0x01,
        Door1 = 1 << 1, //0x02,
        Door2 = 1 << 2, //0x04,
        Door3 = 1 << 3, //0x08,
        Door4 = 1 << 4, //0x10,
        Door5 = 1 << 5, //0x20,
        Door6 = 1 << 6, //0x40,
        Door7 = 1 << 7, //0x80,
    };

    /// <summary>
    /// The 80 to 83 group repeats the time-zone names of EventDebugElevator values 0 to 3 offset by
    /// 80, while the floor card codes sit at 3 and 4 here but at 4 and 5 in EventDebugElevator.
    /// </summary>
    public enum EventFloor : byte
    {
        EventFloorFloorButton = 0,
        EventFloorFloorUnlockedWithoutCard = 1,
        EventFloorFloorNotAllowedWithoutCard = 2,
        EventFloorFloorUnlockedWithCard = 3,
        EventFloorFloorNotAllowedWithCard = 4,
        EventFloorFloorsUnlockedWithCard = 5,

        EventFloorTzModeOverrideEnabled = 20,
        EventFloorTzModeOverrideDisabled = 21,
        EventFloorTzModeOverrideEnabledWithAutoResume = 22,

        EventFloorElevatorSecurityLevelChanged = 60,
        EventElevatorFloorTZStart = 80,
        EventElevatorFloorTZModeChanged = 81,
        EventElevatorFloorHTZModeChanged = 82,
        EventElevatorFloorOTZModeChanged = 83,
    }

    /// <summary>
    /// Each table takes a distinct power-of-two bit from 0x0001 to 0x1000, thirteen bits within the
    /// ushort range, so tables combine with bitwise OR; for example DoorTimeZoneTable |
    /// DoorConfigTable is 0x0102. Without a Flags attribute, ToString on such a combination prints
    /// the number instead of the member names.
    /// </summary>
    public enum DoorPanelTables : ushort
    {
        [Description("Door Holiday Time Zone Configuration Table")]
        DoorHolidayTimeZoneTable = 0x0001,
        [Description("Door Time Zone Configuration Table")]
        DoorTimeZoneTable = 0x0002,
        [Description("User Holiday Time Zone Configuration Table")]
        UserHolidayTimeZoneTable = 0x0004,
        [Description("User Time Zone Configuration Table")]
        UserTimeZoneTable = 0x0008,
        [Description("Door Holiday Group Configuration Table")]
        DoorHolidayGroupTable = 0x0010,
        [Description("User Holiday Group Configuration Table")]
        UserHolidayGroupTable = 0x0020,
        [Description("IO Configuration Table")]
        IOConfigTable = 0x0040,
        [Description("Reader Configuration Table")]
        ReaderConfigTable = 0x0080,
        [Description("Door Configuration Table")]
        DoorConfigTable = 0x0100,
        [Description("User Name Configuration Table")]
        UserNameTable = 0X0200,
        [Description("User Configuration Table")]
        UserTable = 0X0400,
        [Description("Door OTR Time Zone Configuration Table")]
        DoorOTZTable = 0X0800,
        [Description("Door Panel Configuration Table")]
        PanelConfigTable = 0X1000,
    }

    /// <summary>
    /// Uses its own bits from 0x01 to 0x400, eleven in all; tables with the same name sit on
    /// different bits than in DoorPanelTables (UserTable is 0x01 here but 0x0400 there), so masks
    /// from the two enums cannot be mixed.
    /// </summary>
    public enum ElevatorPanelTables : ushort
    {
        UserTable = 0x01,
        UserFloorTable = 0x02,
        UserTimeZoneTable = 0x04,
        UserHolidayGroupTable = 0x08,
        UserHolidayTimeZoneTable = 0x10,
        DeviceConfigTable = 0x20,
        FloorTimeZoneTable = 0x40,
        FloorHolidayGroupTable = 0x80,
        FloorHolidayTimeZoneTable = 0x100,

        FloorOTZTable = 0x200,

        PanelConfigTable = 0x400,
    }

    /// <summary>
    /// Only 0 and 2 are defined; a raw value of 1 casts to an unnamed AESMode.
    /// </summary>
    public enum AESMode
    {
        [Description("No Encryption")]
        Disabled = 0,
        [Description("256bit AES")]
        Enabled256Bit = 2
    }

    /// <summary>
    /// Every card-format enum numbers its own members from 0, so the same number names a different
    /// format in each bit-length enum, and the bit length has to pick the enum first.
    /// </summary>
    public enum CardFormat26Bit
    {
        [Description("HID 26bit (Industry Standard)")]
        HIDStandard = 0,
    }

    public enum CardFormat32Bit
    {
        [Description("Kantech")]
        Kantech = 0,
        [Description("CSN")]
        CSN = 1,
        [Description("CSN Type 2")]
        CSNType2 = 2,
    }

    public enum CardFormat36Bit
    {
        [Description("Keyscan Indala")]
        KeyscanIndala = 0,
        [Description("Verex G-Prox")]
        VerexGProx = 1,
        /// <summary>
        /// Has no Description, unlike the other two members, so any lookup of description text has
        /// to cope with its absence.
        /// </summary>
        Continental = 2,
    }

    public enum CardFormat34Bit
    {
        [Description("HID Standard")]
        HID = 0,
        [Description("HID C10001")]
        HIDC10001 = 1,
        [Description("HID 0009P")]
        HID0009P = 2,
        [Description("Honeywell FS42")]
        HoneywellFS42 = 3,
    }

    public enum CardFormat35Bit
    {
        [Description("XceedID")]
        XceedID = 0,
    }

    public enum CardFormat33Bit
    {
        [Description("DSX")]
        DSX = 0,
    }

    public enum CardFormat39Bit
    {
        [Description("Kantech XSF")]
        KantechXSF = 0,
    }

    public enum CardFormat37Bit
    {
        [Description("XceedID")]
        XceedID = 0,
        [Description("Fairways")]
        Fairways = 1,
        [Description("Indala")]
        Indala = 2,
        [Description("Honeywell")]
        Honeywell = 3,
        /// <summary>
        /// These three members carry no Description attribute, unlike the four above them.
        /// </summary>
        Interlogix = 4,
        H10302_FS001 = 5,
        Interlogix_Xceed = 6,
    }

    public enum CardFormat50Bit
    {
        [Description("NORLETO")]
        NORLETO = 0
    }

    public enum CardFormat75Bit
    {
        [Description("Common Access Card")]
        CAC = 0
    }

    /// <summary>
    /// Implicit numbering makes Unknown 0 through NotConnected 6, so a default DoorStatus is
    /// Unknown; inserting a member shifts every later number.
    /// </summary>
    public enum DoorStatus
    {
        [Description("Unknown")]
        Unknown,
        [Description("Closed")]
        Closed,
        [Description("Open")]
        Open,
        [Description("Held Open")]
        Held_Open,
        [Description("Forced Open")]
        Forced_Open,
        [Description("Short")]
        Short,
        [Description("Not Connected")]
        NotConnected
    }

    /// <summary>
    /// Explicit values 0x00 to 0x08, so a default DoorTimeZoneMode is Lockdown rather than Unknown;
    /// each named mode carries a Description and a MappedToColor with three color strings.
    /// </summary>
    public enum DoorTimeZoneMode
    {
        [MappedToColor("#ab0000", "#ee0000", "#FFF")]
        [Description("Lockdown")]
        Lockdown = 0x00,

        [MappedToColor("#ffe400", "#FFEB33", "#000")]
        [Description("Card Only")]
        Card = 0x01,

        [MappedToColor("#007eff", "#3399FF", "#FFF")]
        [Description("Pin Only")]
        Pin = 0x02,

        [MappedToColor("#43a1b9", "#68B5C8", "#FFF")]
        [Description("Card or Pin")]
        CardOrPin = 0x03,

        [MappedToColor("#7600ad", "#A300F0", "#FFF")]
        [Description("Card and Pin")]
        CardAndPin = 0x04,

        [MappedToColor("#0e7b00", "#1AC800", "#FFF")]
        [Description("Unlock")]
        Unlock = 0x05,

        [MappedToColor("#1eff00", "#4DFF33", "#000")]
        [Description("First Credential In")]
        UnlockWithFirstCardIn = 0x06,

        [MappedToColor("#565656", "#787878", "#FFF")]
        [Description("Dual Credential")]
        DualCard = 0x07,

        /// <summary>
        /// The only mode without Description or MappedToColor, so code that reads those attributes
        /// gets nothing for this member.
        /// </summary>
        Unknown = 0x08,
    }
}
