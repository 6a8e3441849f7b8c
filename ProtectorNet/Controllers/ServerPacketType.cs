/*
 * Byte-backed, so every code must stay at or below 255. Explicit anchors split the codes into
 * numbered groups with gaps between them.
 */
namespace ProtectorNet.Controllers;

/// <summary>
/// Codes sent from server to panel which define types of packets in the realtime protocol.
/// </summary>
public enum ServerPacketType : byte
{
    /// <summary>
    /// Implicit run: Prelogin_Ack is 1 and IsServerThere_Ack is 10. Reordering this run changes the
    /// byte that is sent.
    /// </summary>
    Null_Ack = 0,
    Prelogin_Ack,
    Prelogin_Nack,
    Login_Ack,
    Login_Ack_With_Time,
    Logout_Ack,
    Event_Ack,
    TimeDate_Ack,
    Error_Ack,
    Prelogin_Error_Ack,
    IsServerThere_Ack,
    ForcedLogout = 30,
    IsPanelThere,
    Go_Fire_Alarm_Mode,
    Stop_Fire_Alarm_Mode,
    FennoLin,
    /// <summary>
    /// Implicit run from 40: WhatsYourDoorSecurityLevels ends up as 44.
    /// </summary>
    WhatsYourTime = 40,
    WhatsYourID,
    WhatsYourTableVersions,
    WhatsYourBootloaderVersion,
    WhatsYourDoorSecurityLevels,

    HeresYourNewTime = 60,
    HeresYourNewID,
    HeresYourNewTableVersions,
    /// <summary>
    /// The explicit 63 matches the implicit count from 60. It also pins the value, so an insertion
    /// above would collide with it rather than shift it.
    /// </summary>
    HeresYourNewDoorSecurityLevels = 63,

    UpdateFlashUserTable = 80,
    UpdateFlashUserFloorTable,
    UpdateFlashUserTzTable,
    UpdateFlashUserHgTable,
    UpdateFlashUserHtzTable,
    UpdateFlashDoorCfgTable,
    UpdateFlashDoorTzTable,
    UpdateFlashDoorHgTable,
    UpdateFlashDoorHtzTable,
    UpdateFlashDoorOtzTable,
    UpdateFlashReaderCfgTable,
    UpdateFlashIOCfgTable,
    UpdateFlashPanelCfgTable,
    UpdateFlashDeviceCfgBundleTable,
    UpdateFlashFloorTzTable,
    UpdateFlashDeviceHgTable,
    UpdateFlashFloorHtzTable,
    UpdateFlashElevatorOtzTable,
    UpdateFlashInputTzTable,
    UpdateFlashInputHtzTable,
    UpdateFlashOutputTzTable,
    UpdateFlashOutputHtzTable,
    UpdateFlashActionCfgBundleTable,
    UpdateFlashCardMappingTable,
    /// <summary>
    /// Implicitly 104, the end of the run from 80. Adding a member anywhere above renumbers every
    /// later table code.
    /// </summary>
    UpdateFlashNotUsed127Table,

    UpdateFirmware = 130,
    UpdateBootLoader,
    /// <summary>
    /// UpdateBootLoader is 131, so 132 is left unassigned.
    /// </summary>
    LiveUpdateCommand = 133,

    /// <summary>
    /// Implicit run from 140: SendMeTableValidation is 148.
    /// </summary>
    SendMeUserTableInfo = 140,
    SendMeUserTable,
    SendMeFlashContents,
    SystemCommand143,
    SlaveDeviceCommand,
    SendMeDisplayStatus,
    SendMeAllChanges,
    StopSendingMeAllChanges,
    SendMeTableValidation,

    ForcedFlashBankErase = 180,
    ForcedFlashChipErase,
    ForcedFlash2EventErase,
    ApbCommand = 190,
    RelayCommand,
    UserControlCommand,
    /// <summary>
    /// 200 to 206 are implicit; the explicit values from 207 to 211 continue the same sequence.
    /// </summary>
    OverrideRelay = 200,
    OverrideDoorTzMode,
    OverrideLcd,
    OverrideOneRelay,
    OverrideOneDoorTzMode,
    OverrideRelay2,
    OverrideDoorTzMode2,
    GeneralCommand = 207,
    OverrideReserved2 = 208,
    OverrideFloorTzMode = 209,
    OverrideReserved3 = 210,
    OverrideInputTzMode2 = 211,
    /// <summary>
    /// AperioCommand is implicitly 221, and Command2 repeats the next value, 222, explicitly.
    /// </summary>
    ChangeEventReportMode = 220,
    AperioCommand,
    Command2 = 222,
    Encrypted = 250,
}
