using ProtectorNet.Cameras.Abstract;
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Linking.Actions;
using ProtectorNet.Linking.Triggers;
using System;

#nullable enable
namespace ProtectorNet.Linking.Actions
{
  /// <summary>
  /// Reader-trigger result that adds optional camera fields. These stay null or unset unless a
  /// caller fills them.
  /// </summary>
  public class WaitForReaderWithAPGActionResult : ReaderTrigger
  {
    public int? CameraDeviceId { get; set; }

    public string CameraDeviceType { get; set; }

    public string CameraTime { get; set; }

    /// <summary>
    /// A user and card are optional, matching reader events that have no badge holder.
    /// </summary>
    public WaitForReaderWithAPGActionResult(
      IGen1PanelSession panelSession,
      int deviceId,
      int deviceIndex,
      string deviceName,
      ReaderTriggers triggerType,
      DateTime occuredOn,
      Door door,
      User? user = null,
      Card card = null)
      : base((IPanelSession) panelSession, deviceId, deviceIndex, deviceName, triggerType, occuredOn, (DoorBase) door, user, card)
    {
    }
  }
}
namespace ProtectorNet
{
  /// <summary>
  /// One-byte packet type codes for the panel protocol. The values are on the wire, so existing
  /// numbers must never change. PanelCommand, PanelEvent, PanelStatus and PanelResponse mark which
  /// direction and role each code has.
  /// </summary>
  public enum PanelPacketType : byte
  {
    [PanelCommand] NullPacket = 0,
    /// <summary>
    /// RequiresResponseOfType lists the server packets that count as a reply to this one. Prelogin
    /// accepts either an ack or a nack.
    /// </summary>
    [PanelCommand] [RequiresResponseOfType(new ServerPacketType[] {
    ServerPacketType.Prelogin_Ack,
    ServerPacketType.Prelogin_Nack})] Prelogin = 1,
    [PanelCommand] [RequiresResponseOfType(new ServerPacketType[] {
    ServerPacketType.Login_Ack})] Login = 2,
    [PanelCommand] [RequiresResponseOfType(new ServerPacketType[] {
    ServerPacketType.Logout_Ack})] Logout = 3,
    /// <summary>
    /// Event is the only PanelEvent member. Each one must be answered with Event_Ack.
    /// </summary>
    [PanelEvent] [RequiresResponseOfType(new ServerPacketType[] {
    ServerPacketType.Event_Ack})] Event = 4,
    [PanelCommand] [RequiresResponseOfType(new ServerPacketType[] {
    ServerPacketType.TimeDate_Ack})] TimeDate = 5,
    /// <summary>
    /// Debug and NullPacket declare no required response.
    /// </summary>
    [PanelCommand] Debug = 6,
    [PanelCommand] [RequiresResponseOfType(new ServerPacketType[] {
    ServerPacketType.IsServerThere_Ack})] IsServerThere = 7,
    /// <summary>
    /// Status codes start at 0x0F. Values 8 to 14 are not defined in this enum.
    /// </summary>
    [PanelStatus] ChangedDoorInput = 15, // 0x0F
    [PanelStatus] ChangedRelay = 16, // 0x10
    [PanelStatus] ChangedRelayOtherInfo = 17, // 0x11
    [PanelStatus] ChangedDoorStatus = 18, // 0x12
    [PanelStatus] ChangedDoorOverride = 19, // 0x13
    [PanelStatus] ChangedDoorInput2 = 20, // 0x14
    [PanelStatus] ChangedDoorRelay = 21, // 0x15
    [PanelStatus] ChangedIOBoardInput = 22, // 0x16
    [PanelStatus] ChangedIOBoardRelay = 23, // 0x17
    [PanelStatus] ChangedDoorStatus2 = 24, // 0x18
    [PanelStatus] ChangedFloorTzModeStatus = 25, // 0x19
    [PanelStatus] ChangedApbInfo = 26, // 0x1A
    /// <summary>
    /// Response codes are grouped by command family in ranges such as 0x1F, 0x28, 0x3C, 0x50 and
    /// 0x8C.
    /// </summary>
    [PanelResponse] IsPanelThere_Ack = 31, // 0x1F
    [PanelResponse] IsPanelThere_Ack_WithInfo = 32, // 0x20
    [PanelResponse] Go_Fire_Alarm_Mode_Ack = 33, // 0x21
    [PanelResponse] Stop_Fire_Alarm_Mode_Ack = 34, // 0x22
    [PanelResponse] FennoLin_Ack = 35, // 0x23
    [PanelResponse] WhatsYourTime_Ack = 40, // 0x28
    [PanelResponse] WhatsYourID_Ack = 41, // 0x29
    [PanelResponse] WhatsYourTableVersions_Ack = 42, // 0x2A
    [PanelResponse] WhatsYourBootloaderVersion_Ack = 43, // 0x2B
    [PanelResponse] WhatsYourDoorSecurityLevels_Ack = 44, // 0x2C
    [PanelResponse] HeresYourNewTime_Ack = 60, // 0x3C
    [PanelResponse] HeresYourNewID_Ack = 61, // 0x3D
    [PanelResponse] HeresYourNewTableVersions_Ack = 62, // 0x3E
    [PanelResponse] HeresYourNewDoorSecurityLevels_Ack = 63, // 0x3F
    [PanelResponse] HeresYourNewInternalCounterValue_Ack = 64, // 0x40
    /// <summary>
    /// Table update replies come in pairs: the ack is always even and the nack is the next odd
    /// value.
    /// </summary>
    [PanelResponse] UpdateFlashUserTable_Ack = 80, // 0x50
    [PanelResponse] UpdateFlashUserTable_Nack = 81, // 0x51
    [PanelResponse] UpdateFlashUserFloorTable_Ack = 82, // 0x52
    [PanelResponse] UpdateFlashUserFloorTable_Nack = 83, // 0x53
    [PanelResponse] UpdateFlashUserTzTable_Ack = 84, // 0x54
    [PanelResponse] UpdateFlashUserTzTable_Nack = 85, // 0x55
    [PanelResponse] UpdateFlashUserHgTable_Ack = 86, // 0x56
    [PanelResponse] UpdateFlashUserHgTable_Nack = 87, // 0x57
    [PanelResponse] UpdateFlashUserHtzTable_Ack = 88, // 0x58
    [PanelResponse] UpdateFlashUserHtzTable_Nack = 89, // 0x59
    [PanelResponse] UpdateFlashDoorCfgTable_Ack = 90, // 0x5A
    [PanelResponse] UpdateFlashDoorCfgTable_Nack = 91, // 0x5B
    [PanelResponse] UpdateFlashDoorTzTable_Ack = 92, // 0x5C
    [PanelResponse] UpdateFlashDoorTzTable_Nack = 93, // 0x5D
    [PanelResponse] UpdateFlashDoorHgTable_Ack = 94, // 0x5E
    [PanelResponse] UpdateFlashDoorHgTable_Nack = 95, // 0x5F
    [PanelResponse] UpdateFlashDoorHtzTable_Ack = 96, // 0x60
    [PanelResponse] UpdateFlashDoorHtzTable_Nack = 97, // 0x61
    [PanelResponse] UpdateFlashDoorOtzTable_Ack = 98, // 0x62
    [PanelResponse] UpdateFlashDoorOtzTable_Nack = 99, // 0x63
    [PanelResponse] UpdateFlashReaderCfgTable_Ack = 100, // 0x64
    [PanelResponse] UpdateFlashReaderCfgTable_Nack = 101, // 0x65
    [PanelResponse] UpdateFlashIOCfgTable_Ack = 102, // 0x66
    [PanelResponse] UpdateFlashIOCfgTable_Nack = 103, // 0x67
    [PanelResponse] UpdateFlashPanelCfgTable_Ack = 104, // 0x68
    [PanelResponse] UpdateFlashPanelCfgTable_Nack = 105, // 0x69
    [PanelResponse] UpdateFlashDeviceCfgBundleTable_Ack = 106, // 0x6A
    [PanelResponse] UpdateFlashDeviceCfgBundleTable_Nack = 107, // 0x6B
    [PanelResponse] UpdateFlashFloorTzTable_Ack = 108, // 0x6C
    [PanelResponse] UpdateFlashFloorTzTable_Nack = 109, // 0x6D
    [PanelResponse] UpdateFlashDeviceHgTable_Ack = 110, // 0x6E
    [PanelResponse] UpdateFlashDeviceHgTable_Nack = 111, // 0x6F
    [PanelResponse] UpdateFlashFloorHtzTable_Ack = 112, // 0x70
    [PanelResponse] UpdateFlashFloorHtzTable_Nack = 113, // 0x71
    [PanelResponse] UpdateFlashElevatorOtzTable_Ack = 114, // 0x72
    [PanelResponse] UpdateFlashElevatorOtzTable_Nack = 115, // 0x73
    [PanelResponse] UpdateFlashInputTzTable_Ack = 116, // 0x74
    [PanelResponse] UpdateFlashInputTzTable_Nack = 117, // 0x75
    [PanelResponse] UpdateFlashInputHtzTable_Ack = 118, // 0x76
    [PanelResponse] UpdateFlashInputHtzTable_Nack = 119, // 0x77
    [PanelResponse] UpdateFlashOutputTzTable_Ack = 120, // 0x78
    [PanelResponse] UpdateFlashOutputTzTable_Nack = 121, // 0x79
    [PanelResponse] UpdateFlashOutputHtzTable_Ack = 122, // 0x7A
    [PanelResponse] UpdateFlashOutputHtzTable_Nack = 123, // 0x7B
    [PanelResponse] UpdateFlashActionCfgBundleTable_Ack = 124, // 0x7C
    [PanelResponse] UpdateFlashActionCfgBundleTable_Nack = 125, // 0x7D
    /// <summary>
    /// These NotUsed names do not line up with their values: "NotUsed126" is 126/127 and
    /// "NotUsed127" is 128/129. Keep the names as they are so the numbers stay the same.
    /// </summary>
    [PanelResponse] UpdateFlashNotUsed126Table_Ack = 126, // 0x7E
    [PanelResponse] UpdateFlashNotUsed126Table_Nack = 127, // 0x7F
    [PanelResponse] UpdateFlashNotUsed127Table_Ack = 128, // 0x80
    [PanelResponse] UpdateFlashNotUsed127Table_Nack = 129, // 0x81
    /// <summary>
    /// UpdateFirmware has an ack but no nack code.
    /// </summary>
    [PanelResponse] UpdateFirmware_Ack = 130, // 0x82
    [PanelResponse] UpdateBootLoader_Ack = 131, // 0x83
    [PanelResponse] UpdateBootLoader_Nack = 132, // 0x84
    [PanelResponse] LiveUpdateCommand_Ack = 133, // 0x85
    [PanelResponse] LiveUpdateCommand_Nack = 134, // 0x86
    [PanelResponse] SendMeUserTableInfo_Ack = 140, // 0x8C
    [PanelResponse] SendMeUserTable_Ack = 141, // 0x8D
    [PanelResponse] SendMeFlashContents_Ack = 142, // 0x8E
    [PanelResponse] SendMeFlashContents_Nack = 143, // 0x8F
    [PanelResponse] SendMeRelayStatus_Ack = 144, // 0x90
    [PanelResponse] SendMeDoorTzModeOverrideStatus_Ack = 145, // 0x91
    [PanelResponse] SendMeDisplayStatus_Ack = 146, // 0x92
    [PanelResponse] SendMeTableValidation_Ack = 147, // 0x93
    [PanelResponse] ForcedFlashBankErase_Ack = 180, // 0xB4
    [PanelResponse] ForcedFlashChipErase_Ack = 181, // 0xB5
    [PanelResponse] ForcedFlash2EventErase_Ack = 182, // 0xB6
    [PanelResponse] ApbCommand_Ack = 190, // 0xBE
    [PanelResponse] ApbCommand_Nack = 191, // 0xBF
    [PanelResponse] RelayCommand_Ack = 192, // 0xC0
    [PanelResponse] UserControlCommand_Ack = 193, // 0xC1
    [PanelResponse] UserControlCommand_Nack = 194, // 0xC2
    [PanelResponse] OverrideRelay_Ack = 200, // 0xC8
    [PanelResponse] OverrideRelay_Nack = 201, // 0xC9
    [PanelResponse] OverrideDoorTzMode_Ack = 202, // 0xCA
    [PanelResponse] OverrideDoorTzMode_Nack = 203, // 0xCB
    [PanelResponse] OverrideLcd_Ack = 204, // 0xCC
    [PanelResponse] OverrideLcd_Nack = 205, // 0xCD
    [PanelResponse] OverrideOneRelay_Ack = 206, // 0xCE
    [PanelResponse] OverrideOneDoorTzMode_Ack = 207, // 0xCF
    [PanelResponse] OverrideRelay2_Ack = 208, // 0xD0
    [PanelResponse] OverrideDoorTzMode2_Ack = 209, // 0xD1
    [PanelResponse] GeneralCommand_Ack = 210, // 0xD2
    [PanelResponse] OverridReserved2_Ack = 211, // 0xD3
    [PanelResponse] OverrideFloorTzMode_Ack = 212, // 0xD4
    [PanelResponse] OverrideReserved3_Ack = 213, // 0xD5
    [PanelResponse] OverrideInputTzMode2_Ack = 214, // 0xD6
    [PanelResponse] ChangeEventReportMode_Ack = 220, // 0xDC
    [PanelResponse] AperioCommand_Ack = 221, // 0xDD
    [PanelResponse] Command1_Ack = 222, // 0xDE
    [PanelResponse] Command1_Nack = 223, // 0xDF
    [PanelResponse] Command2_Ack = 224, // 0xE0
    [PanelResponse] Command2_Nack = 225, // 0xE1
    /// <summary>
    /// BusyNow and Error2 use the top range, apart from the command families.
    /// </summary>
    [PanelResponse] BusyNow_Ack = 240, // 0xF0
    [PanelResponse] Error2_Ack = 241, // 0xF1
    /// <summary>
    /// 250 is the highest value and is marked as a command, not a response.
    /// </summary>
    [PanelCommand] Encryped2 = 250, // 0xFA
  }
}
