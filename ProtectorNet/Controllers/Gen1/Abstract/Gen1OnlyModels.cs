/*
 * Declares the contracts the panel layer is written against and the numeric codes that panels
 * exchange. A live connection is an IPanelSession, which IPanelStateManager tracks per tenant and
 * looks up by MAC address or panel id. Commands leave through a session's Send or ChainedSend, and
 * ICommandGroup collects several ICommand values under int keys. Incoming events are IPanelEvent
 * records that carry an EventDeviceType beside a raw uint EventType. IPanelModelManager resolves
 * model capabilities by string id or FirmwareDeviceType, and the enums pin their wire values
 * explicitly, several with Description, LabeledOnPanelAs or MappedToColor attributes for display.
 */
using ProtectorNet.CommonActors;
using System.ComponentModel;
using System.Net.Sockets;

namespace ProtectorNet.Controllers.Gen1.Abstract
{
    public interface IRawCardDataSubscription
    {
        /// <summary>
        /// Registration takes a tenant, a connection id and one panel and reader pair; panelId is
        /// an int here, while sessions and events carry PanelId as a uint, so callers convert.
        /// </summary>
        Task Subscribe(Guid tenantId, string connectionId, int panelId, int readerId);
        /// <summary>
        /// Takes only the connection id, with no tenant, panel or reader to narrow which
        /// subscriptions it applies to.
        /// </summary>
        Task Unsubscribe(string connnectionId);
        /// <summary>
        /// Both callbacks take the triggering IPanelEvent plus its panel and reader ids, and report
        /// a bool through the returned Task.
        /// </summary>
        Task<bool> OnUnknownCardFormat(Guid tenantId, IPanelEvent panelEvent, int panelId, int readerId);
        Task<bool> OnAccessDenied(Guid tenantId, IPanelEvent panelEvent, int panelId, int readerId);
    }

    public interface ITempUserManager
    {
        Task RequestTempUserInfo(IPanelSession session);
        /// <summary>
        /// Synchronous, unlike its neighbours: it takes the user count and the empty user space
        /// count for one session and returns nothing to await.
        /// </summary>
        void UpdateTempUserInfo(IPanelSession session, int numOfUsers, int numOfEmptyUserSpace);
        Task ClearTemporaryUsers(IPanelSession session);
        /// <summary>
        /// Add and delete are addressed by tenant and user id rather than by session, and each
        /// returns TempUserResult values keyed by int; leaving out startTime or endTime passes null
        /// for that bound.
        /// </summary>
        Task<Dictionary<int, TempUserResult>> AddTempUser(Guid tenantId, int userId, DateTime? startTime = null, DateTime? endTime = null);
        Task<Dictionary<int, TempUserResult>> DeleteTempUser(Guid tenantId, int userId);
    }

    /// <summary>
    /// Byte-backed, with values 0 to 3 in declaration order.
    /// </summary>
    public enum FirstCardInHoldOff : byte
    {
        None,
        Time30M,
        Time1H,
        Time2H
    }

    /// <summary>
    /// Int-backed, with explicit restarts. Debug devices take 0 to 7 and card readers 10 to 17, so
    /// CardReader3 is 13. EventDeviceDebugDebug at 20 places Panel at 21 and Relay at 26. Floor
    /// starts a block at 70, special codes use 100, 101 and 110 to 117, and BAD_DATA is 255. The
    /// values 8, 9, 18 and 19 have no name.
    /// </summary>
    public enum EventDeviceType : int
    {
        EventDeviceDebugPanel,

        EventDeviceDebugDoor,

        EventDeviceDebugReader,

        EventDeviceDebugUser,

        EventDeviceDebugFlash,

        EventDeviceDebugAperio,

        EventDeviceDebugElevator,

        EventDeviceDebugIO,

        EventDeviceDebugCardReader0 = 10,

        EventDeviceDebugCardReader1,

        EventDeviceDebugCardReader2,

        EventDeviceDebugCardReader3,

        EventDeviceDebugCardReader4,

        EventDeviceDebugCardReader5,

        EventDeviceDebugCardReader6,

        EventDeviceDebugCardReader7,

        EventDeviceDebugDebug = 20,

        EventDevicePanel,

        EventDeviceDoor,

        EventDeviceReader,

        EventDeviceAperio,

        EventDeviceInput,

        EventDeviceRelay,

        EventDeviceFloor = 70,

        EventDeviceDoorReaderOutside,

        EventDeviceDoorReaderInside,

        EventDeviceElevatorReader,

        EventDeviceStandAloneReader,

        EventDeviceInternalCounter,

        EventDeviceSpecial_FloorUnlockedWithCard = 100,

        EventDeviceSpecial_FloorNotAllowedWithCard,

        EventDeviceSpecial_DoorApbNewUserLocation = 110,

        EventDeviceSpecial_DoorApbNewUserLocation1,

        EventDeviceSpecial_DoorApbNewUserLocation2,

        EventDeviceSpecial_DoorApbNewUserLocation3,

        EventDeviceSpecial_DoorApbNewUserLocation4,

        EventDeviceSpecial_DoorApbNewUserLocation5,

        EventDeviceSpecial_DoorApbNewUserLocation6,

        EventDeviceSpecial_DoorApbNewUserLocation7,

        BAD_DATA = 255
    }

    /// <summary>
    /// Byte codes with gaps: 0 to 14, actions 20 to 24, 60 and 61, Unknown at 65, and reports at
    /// 150 and 151; 60 and 61 are the same numbers as EventDoor's ExitButton and DoorContact.
    /// </summary>
    public enum EventPanel : byte
    {
        EventPanelStart,

        EventPanelSystemPowerStatus,

        EventPanelBatteryStatus,

        EventPanelFirmwareUpdateMode,

        EventPanelCover,

        EventPanelEmergencyAlarmInputChanged,

        EventPanelAuxInputChanged,

        EventPanelEmergencyAlarmStatusChanged,

        EventPanelExternalAlarmStatusInputChanged,

        EventPanelRelayStatusChanged,

        EventPanelSlaveDeviceOnlineStatusChanged,

        EventPanelSlaveDeviceCover,

        EventPanelSlaveDevicePacketError,

        EventPanelDatabaseVersionMismatch,

        EventPanelReboot,

        EventPanelActionStarted = 20,

        EventPanelActionFinished,

        EventPanelOnceADayAction,

        EventPanelCoverOpenAction,

        EventPanelCoverClosedAction,

        EventPanelDoorExitButton = 60,

        EventPanelDoorDoorContact,

        EventPanelUnknown = 65,

        EventPanelReport = 150,

        EventPanelUserDefinedReportAction
    }

    /// <summary>
    /// Blocks start at 0, 20, 60, 71, 80 and 90, and implicit members count on from each start, so
    /// EventDoorMotion is 63, EventDoorTzModeOverrideEnabled2 is 68 and EventDoorModeSourceChanged
    /// is 94.
    /// </summary>
    public enum EventDoor : byte
    {
        EventDoorOpen,

        EventDoorForcedOpen,

        EventDoorHeldOpen,

        EventDoorClosed,

        EventDoorForcedOpenEnded,

        EventDoorLocked = 20,

        EventDoorUnlocked,

        EventDoorHandicapOpenRelayOn,

        EventDoorHandicapOpenRelayOff,

        EventDoorUnlockedOrOpenRelayChanged,

        EventDoorExitButton = 60,

        EventDoorDoorContact,

        EventDoorAutoDoorOpenToExitButton,

        EventDoorMotion,

        EventDoorAutoDoorOpenToEnterButton,

        EventDoorTzModeOverrideEnabled,

        EventDoorTzModeOverrideDisabled,

        EventDoorTzModeOverrideEnabledWithAutoResume,

        EventDoorTzModeOverrideEnabled2,

        EventDoorForbidToUnlockInput = 71,

        EventDoorSecurityLevelChanged = 80,

        EventDoorSecurityLevelMultiChanged,

        EventDoorSecurityLevelReverted,

        EventDoorSecurityLevelMultiReverted,

        EventDoorTZStarted = 90,

        EventDoorTZModeChanged,

        EventDoorHTZModeChanged,

        EventDoorOTZModeChanged,

        EventDoorModeSourceChanged
    }

    /// <summary>
    /// The implicit run ends with EventReaderTempUser at 24; 25 to 28 have no name, ExtraInfo is
    /// 29, and UnknownCardFormat follows LockedCardFormat as 31.
    /// </summary>
    public enum EventReader : byte
    {
        EventReaderCardInvalid,

        EventReaderCardValid,

        EventReaderWrongTimeZone,

        EventReaderNoPrivilege,

        EventReaderPinIncorrect,

        EventReaderKeypadBlockedTemporally,

        EventReaderCardStartWorkingDateInvalid,

        EventReaderCardLastWorkingDateInvalid,

        EventReaderCardMaster,

        EventReaderCardExpectPin,

        EventReaderCardPinValid,

        EventReaderCardFirstFirstCardInPrivilege,

        EventReaderCardTripleSwipe,

        EventReaderTripleSwipeAction,

        EventReaderCardWrongSecurityLevel,

        EventReaderUserActionTriggered,

        EventReaderUserActionInfo,

        EventReaderUserActionDenied,

        EventReaderApbViolatedNotAllowed,

        EventReaderApbViolatedButAllowed,

        EventReaderDoorBannedFromUnlocking,

        EventReaderCardMasterFirstFirstCardInPrivilege,

        EventReaderReaderActionInfo,

        EventReaderStatusReport,

        EventReaderTempUser,

        EventReaderExtraInfo = 29,

        EventReaderLockedCardFormat = 30,

        EventReaderUnknownCardFormat
    }

    /// <summary>
    /// Int-backed, with values 0 to 5; its name matches the EventReader member whose value is 2.
    /// </summary>
    public enum EventReaderWrongTimeZone : int
    {
        DoorChangedFromCardAndPIN,

        UserTZNotAllowed,

        DoorIsInPINMode,

        DoorIsInCardMode,

        DoorIsInDualCardMode,

        DoorIsInCardAndPinMode
    }

    /// <summary>
    /// Int-backed, with values 0 to 8 ending at ReaderDisabled; its name matches the EventReader
    /// member whose value is 3.
    /// </summary>
    public enum EventReaderNoPrivilege : int
    {
        ReaderIsKeypadOnly,

        UserDoorFlagDisabled,

        UserElevatorFlagDisabled,

        DoorIsInExternalAlarm,

        DoorIsInLockdownMode,

        DoorIsInDualCardNotSupervisor,

        DualCardDuplicate,

        TripleSwipeUnavailable,

        ReaderDisabled
    }

    public enum EventInput : byte
    {
        EventInputChanged
    }

    /// <summary>
    /// Floor button and unlock events take 0 to 5, overrides 20 to 22, the security level 60, and
    /// elevator floor time zone events 80 to 83.
    /// </summary>
    public enum EventFloor : byte
    {
        EventFloorFloorButton,

        EventFloorFloorUnlockedWithoutCard,

        EventFloorFloorNotAllowedWithoutCard,

        EventFloorFloorUnlockedWithCard,

        EventFloorFloorNotAllowedWithCard,

        EventFloorFloorsUnlockedWithCard,

        EventFloorTzModeOverrideEnabled = 20,

        EventFloorTzModeOverrideDisabled,

        EventFloorTzModeOverrideEnabledWithAutoResume,

        EventFloorElevatorSecurityLevelChanged = 60,

        EventElevatorFloorTZStart = 80,

        EventElevatorFloorTZModeChanged,

        EventElevatorFloorHTZModeChanged,

        EventElevatorFloorOTZModeChanged
    }

    public enum EventInternalCounter : byte
    {
        EventInternalCounterValueSet,

        EventInternalCounterIncreased,

        EventInternalCounterDecreased,

        EventInternalCounterActionTriggered
    }

    /// <summary>
    /// Values 0 to 14 match the first fifteen EventReader members, so a byte in that range casts
    /// between the two enums unchanged; codes from 15 up exist only in EventReader.
    /// </summary>
    public enum EventReaderOld : byte
    {
        EventReaderCardInvalid,

        EventReaderCardValid,

        EventReaderWrongTimeZone,

        EventReaderNoPrivilege,

        EventReaderPinIncorrect,

        EventReaderKeypadBlockedTemperately,

        EventReaderCardStartWorkingDateInvalid,

        EventReaderCardLastWorkingDateInvalid,

        EventReaderCardMaster,

        EventReaderCardExpectPin,

        EventReaderCardPinValid,

        EventReaderCardFirstFirstCardInPrivilege,

        EventReaderCardTripleSwipe,

        EventReaderTripleSwipeAction,

        EventReaderCardWrongSecurityLevel
    }

    /// <summary>
    /// Sub-types with gaps: 0 to 6, then 10, 20, 30 to 32, and 40 to 41, so
    /// DoNotReadTableDataWhenBootup is 41.
    /// </summary>
    public enum GeneralCommandType : byte
    {
        Reserved,

        OnBoardBuzzer,

        ExternalBuzzer,

        ReaderOutputAction,

        ReaderControl,

        ReaderControlPulses,

        CardInput,

        SetSoftwareInput = 10,

        RunActionCode = 20,

        SoftwareExternalAlarmTurnOn = 30,

        SoftwareExternalAlarmTurnOff,

        SendMeExternalAlarmDoorByte,

        SendRawCardData = 40,

        DoNotReadTableDataWhenBootup
    }
}
