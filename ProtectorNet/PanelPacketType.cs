/*
 * Defines the one-byte codes that open each packet a panel sends to the server, and tags every
 * code with its role: panel command, event, status change, or reply to a server request. Codes
 * that expect an answer also name the ServerPacketType values allowed to reply, so a panel packet
 * can be paired with the server packet that must follow it. Values sit in numbered bands with gaps
 * left free, and most failing replies sit one above their matching success code. Because the enum
 * is stored as a byte, every value must stay within 0–255 and be unique.
 */
using ProtectorNet.Controllers;

namespace ProtectorNet
{
    // UART commands from panel
    public enum PanelPacketType : byte
    {
        /// <summary>
        /// Zero is the enum's default, so an uninitialised or cleared packet type reads as
        /// NullPacket rather than as a real command.
        /// </summary>
        [PanelCommand]
        NullPacket = 00,

        /// <summary>
        /// Prelogin is the only command here that lists two allowed replies, an ack and a nack, so
        /// handling on the server side must be ready to send either one.
        /// </summary>
        [PanelCommand]
        [RequiresResponseOfType(ServerPacketType.Prelogin_Ack, ServerPacketType.Prelogin_Nack)]
        Prelogin = 01,      // size = 1. contains MAC Address

        /// <summary>
        /// Login lists only Login_Ack as its reply; no nack is named for it.
        /// </summary>
        [PanelCommand]
        [RequiresResponseOfType(ServerPacketType.Login_Ack)]
        Login = 02,  // size = 8. contains SCRaKey, AESKey

        [PanelCommand]
        [RequiresResponseOfType(ServerPacketType.Logout_Ack)]
        Logout = 03,

        /// <summary>
        /// Event is the only code tagged as a panel event, and it still requires an Event_Ack back
        /// from the server.
        /// </summary>
        [PanelEvent]
        [RequiresResponseOfType(ServerPacketType.Event_Ack)]
        Event = 04,

        [PanelCommand]
        [RequiresResponseOfType(ServerPacketType.TimeDate_Ack)]
        TimeDate = 05,  // send corrected time/date after login

        /// <summary>
        /// Debug carries no RequiresResponseOfType tag; among the commands, only NullPacket and
        /// Encryped2 share that.
        /// </summary>
        [PanelCommand]
        Debug = 06, 

        [PanelCommand]
        [RequiresResponseOfType(ServerPacketType.IsServerThere_Ack)]
        IsServerThere = 07,                             // that is, Heartbeat


        // retain some space between numbers
        // used to be 20-30 for Input/Output report packet
        [PanelStatus]
        ChangedDoorInput = 15,                          // size = (DoorIndex, InputIndex, InputState)
        /// <summary>
        /// None of the status codes from 15 to 26 carries a required response tag. Codes 27 to 30
        /// are still free, so a new status code can be added there and stay inside this band.
        /// </summary>
        [PanelStatus]
        ChangedRelay = 16,                              // size = (RelayIndex, RelayPolarity) [number 0-255]
        [PanelStatus]
        ChangedRelayOtherInfo = 17,                     // size = (RelayIndex, RelayTzOrHolFlags, RelayTimeDelayOrPulse)

        [PanelStatus]
        ChangedDoorStatus = 18,                         // size = (DoorIndex, Mode, ReaderStatus, LockStatus)

        [PanelStatus]
        ChangedDoorOverride = 19,                       // data = (doorindex, door override)
        [PanelStatus]
        ChangedDoorInput2 = 20,                         // size = (DoorIndex, InputIndex(high byte), Input State (high byte))

        [PanelStatus]
        ChangedDoorRelay = 21,                          // during timed unlock - when door is unlocked/relocked (data = doorindex, doorrelayflags) - doorrelayflags indentify when port, aux, lock relays change status

        [PanelStatus]
        ChangedIOBoardInput = 22,                       // size = (IOBoardIndex, InputIndex, InputState). Although it can currently only support one IO board so far

        [PanelStatus]
        ChangedIOBoardRelay = 23,

        [PanelStatus]
        ChangedDoorStatus2 = 24,

        [PanelStatus]
        ChangedFloorTzModeStatus = 25,

        [PanelStatus]
        ChangedApbInfo = 26,

        /*---------------------------------------- */
        // header block

        [PanelResponse]
        IsPanelThere_Ack = 31,

        /// <summary>
        /// Codes from 31 upward are tagged PanelResponse and carry no required reply of their own.
        /// </summary>
        [PanelResponse]
        IsPanelThere_Ack_WithInfo = 32,                     // data = various panel information

        [PanelResponse]
        Go_Fire_Alarm_Mode_Ack = 33,

        [PanelResponse]
        Stop_Fire_Alarm_Mode_Ack = 34,

        [PanelResponse]
        FennoLin_Ack = 35,                                 // data (byte: door number, if 0xFF then its the lock relay)

        /*---------------------------------------- */

        [PanelResponse]
        WhatsYourTime_Ack = 40,

        /// <summary>
        /// The WhatsYour replies at 40–44 and the HeresYourNew replies at 60–64 follow the same
        /// order. For example, the ID replies are 41 and 61, and the table version replies are 42
        /// and 62.
        /// </summary>
        [PanelResponse]
        WhatsYourID_Ack = 41,

        [PanelResponse]
        WhatsYourTableVersions_Ack = 42,

        [PanelResponse]
        WhatsYourBootloaderVersion_Ack = 43,

        [PanelResponse]
        WhatsYourDoorSecurityLevels_Ack = 44,

        /*---------------------------------------- */

        [PanelResponse]
        HeresYourNewTime_Ack = 60,

        [PanelResponse]
        HeresYourNewID_Ack = 61,

        [PanelResponse]
        HeresYourNewTableVersions_Ack = 62,

        [PanelResponse]
        HeresYourNewDoorSecurityLevels_Ack = 63,

        [PanelResponse]
        HeresYourNewInternalCounterValue_Ack = 64,

        /*---------------------------------------- */

        [PanelResponse]
        UpdateFlashUserTable_Ack = 80,                           // data = [dataLengths, dataBuffer]

        /// <summary>
        /// From 80 to 129, each table has its ack on an even code and its nack on the next odd
        /// code, so the two differ only in the lowest bit. For example, UpdateFlashDoorTzTable_Ack
        /// is 92 and its nack is 93. Keep this pairing when adding a table.
        /// </summary>
        [PanelResponse]
        UpdateFlashUserTable_Nack = 81,

        [PanelResponse]
        UpdateFlashUserFloorTable_Ack = 82,                      // data = [dataLengths, dataBuffer]

        [PanelResponse]
        UpdateFlashUserFloorTable_Nack = 83,

        [PanelResponse]
        UpdateFlashUserTzTable_Ack = 84,                         // data = [dataLengths, dataBuffer]

        [PanelResponse]
        UpdateFlashUserTzTable_Nack = 85,

        [PanelResponse]
        UpdateFlashUserHgTable_Ack = 86,                         // data = [dataLengths, dataBuffer]

        [PanelResponse]
        UpdateFlashUserHgTable_Nack = 87,

        [PanelResponse]
        UpdateFlashUserHtzTable_Ack = 88,                        // data = [dataLengths, dataBuffer]

        [PanelResponse]
        UpdateFlashUserHtzTable_Nack = 89,


        [PanelResponse]
        UpdateFlashDoorCfgTable_Ack = 90,                        
        [PanelResponse]
        UpdateFlashDoorCfgTable_Nack = 91,
        [PanelResponse]
        UpdateFlashDoorTzTable_Ack = 92,
        [PanelResponse]
        UpdateFlashDoorTzTable_Nack = 93,
        [PanelResponse]
        UpdateFlashDoorHgTable_Ack = 94,
        [PanelResponse]
        UpdateFlashDoorHgTable_Nack = 95,
        [PanelResponse]
        UpdateFlashDoorHtzTable_Ack = 96,
        [PanelResponse]
        UpdateFlashDoorHtzTable_Nack = 97,
        [PanelResponse]
        UpdateFlashDoorOtzTable_Ack = 98,
        [PanelResponse]
        UpdateFlashDoorOtzTable_Nack = 99,
        [PanelResponse]
        UpdateFlashReaderCfgTable_Ack = 100, // TABLE_READER_CFG
        [PanelResponse]
        UpdateFlashReaderCfgTable_Nack = 101,
        [PanelResponse]
        UpdateFlashIOCfgTable_Ack = 102, // TABLE_IO_CFG
        [PanelResponse]
        UpdateFlashIOCfgTable_Nack = 103,
        [PanelResponse]
        UpdateFlashPanelCfgTable_Ack = 104, // TABLE_PANEL_CFG
        [PanelResponse]
        UpdateFlashPanelCfgTable_Nack = 105,
        [PanelResponse]
        UpdateFlashDeviceCfgBundleTable_Ack = 106, // TABLE_D_BUNDLE
        [PanelResponse]
        UpdateFlashDeviceCfgBundleTable_Nack = 107,
        [PanelResponse]
        UpdateFlashFloorTzTable_Ack = 108, // TABLE_F_TIMEZONE
        [PanelResponse]
        UpdateFlashFloorTzTable_Nack = 109,
        [PanelResponse]
        UpdateFlashDeviceHgTable_Ack = 110, // TABLE_D_HOLGRP
        [PanelResponse]
        UpdateFlashDeviceHgTable_Nack = 111,
        [PanelResponse]
        UpdateFlashFloorHtzTable_Ack = 112, // TABLE_F_HOLTZ
        [PanelResponse]
        UpdateFlashFloorHtzTable_Nack = 113,
        [PanelResponse]
        UpdateFlashElevatorOtzTable_Ack = 114, // TABLE_E_OUTPUTTZ
        [PanelResponse]
        UpdateFlashElevatorOtzTable_Nack = 115,
        [PanelResponse]
        UpdateFlashInputTzTable_Ack = 116, // TABLE_IN_TIMEZONE
        [PanelResponse]
        UpdateFlashInputTzTable_Nack = 117,
        [PanelResponse]
        UpdateFlashInputHtzTable_Ack = 118, // TABLE_IN_HOLTZ
        [PanelResponse]
        UpdateFlashInputHtzTable_Nack = 119,
        [PanelResponse]
        UpdateFlashOutputTzTable_Ack = 120, // TABLE_OT_TIMEZONE
        [PanelResponse]
        UpdateFlashOutputTzTable_Nack = 121,
        [PanelResponse]
        UpdateFlashOutputHtzTable_Ack = 122, // TABLE_OT_HOLTZ
        [PanelResponse]
        UpdateFlashOutputHtzTable_Nack = 123,
        [PanelResponse]
        UpdateFlashActionCfgBundleTable_Ack = 124, // TABLE_A_BUNDLE
        [PanelResponse]
        UpdateFlashActionCfgBundleTable_Nack = 125,
        [PanelResponse]
        UpdateFlashCardMappingTable_Ack = 126, // TABLE_C_MAPPING
        [PanelResponse]
        UpdateFlashCardMappingTable_Nack = 127,
        /// <summary>
        /// Codes 128 and 129 close the 80–129 table band, so the next group can begin at 130.
        /// </summary>
        [PanelResponse]
        UpdateFlashNotUsed127Table_Ack = 128,
        [PanelResponse]
        UpdateFlashNotUsed127Table_Nack = 129,

        /// <summary>
        /// UpdateFirmware_Ack at 130 has no matching nack, so the even/odd pairing stops here. The
        /// bootloader and live update codes at 131–134 pair ack then nack on odd then even numbers.
        /// </summary>
        [PanelResponse]
        UpdateFirmware_Ack = 130,
        [PanelResponse]
        UpdateBootLoader_Ack = 131,
        [PanelResponse]
        UpdateBootLoader_Nack = 132,                    // bootloader not new enough

        [PanelResponse]
        LiveUpdateCommand_Ack = 133,
        [PanelResponse]
        LiveUpdateCommand_Nack = 134,

        /*---------------------------------------- */

        [PanelResponse]
        SendMeUserTableInfo_Ack = 140,                     // user count, floor count

        /// <summary>
        /// The SendMe replies run from 140 to 147, and only SendMeFlashContents has a nack, at 143.
        /// </summary>
        [PanelResponse]
        SendMeUserTable_Ack = 141,                         // data = [dataLengths, dataBuffer]

        [PanelResponse]
        SendMeFlashContents_Ack = 142,

        [PanelResponse]
        SendMeFlashContents_Nack = 143,

        [PanelResponse]
        SendMeRelayStatus_Ack = 144,

        [PanelResponse]
        SendMeDoorTzModeOverrideStatus_Ack = 145,

        [PanelResponse]
        SendMeDisplayStatus_Ack = 146,

        [PanelResponse]
        SendMeTableValidation_Ack = 147,


        /*---------------------------------------- */

        [PanelResponse]
        ForcedFlashBankErase_Ack = 180,

        /// <summary>
        /// The erase acknowledgements at 180–182 have no nack codes.
        /// </summary>
        [PanelResponse]
        ForcedFlashChipErase_Ack = 181,

        [PanelResponse]
        ForcedFlash2EventErase_Ack = 182,

        /*---------------------------------------- */

        [PanelResponse]
        ApbCommand_Ack = 190,

        [PanelResponse]
        ApbCommand_Nack = 191,

        /// <summary>
        /// RelayCommand_Ack at 192 has no nack, unlike the APB command and user control command on
        /// either side of it.
        /// </summary>
        [PanelResponse]
        RelayCommand_Ack = 192,

        [PanelResponse]
        UserControlCommand_Ack = 193,

        [PanelResponse]
        UserControlCommand_Nack = 194,

        /*---------------------------------------- */

        [PanelResponse]
        OverrideRelay_Ack = 200,

        /// <summary>
        /// OverrideRelay and OverrideDoorTzMode have ack/nack pairs at 200–203, and OverrideLcd has
        /// its pair at 204–205.
        /// </summary>
        [PanelResponse]
        OverrideRelay_Nack = 201,

        [PanelResponse]
        OverrideDoorTzMode_Ack = 202,

        [PanelResponse]
        OverrideDoorTzMode_Nack = 203,

        [PanelResponse]
        OverrideLcd_Ack = 204,

        [PanelResponse]
        OverrideLcd_Nack = 205,

        /// <summary>
        /// From 206 to 214, the override replies have ack codes only. GeneralCommand, at 210–211,
        /// is the one pair in that range that keeps a nack.
        /// </summary>
        [PanelResponse]
        OverrideOneRelay_Ack = 206,

        [PanelResponse]
        OverrideOneDoorTzMode_Ack = 207,

        [PanelResponse]
        OverrideRelay2_Ack = 208,

        [PanelResponse]
        OverrideDoorTzMode2_Ack = 209,

        [PanelResponse]
        GeneralCommand_Ack = 210,

        [PanelResponse]
        GeneralCommand_Nack = 211,

        [PanelResponse]
        OverrideFloorTzMode_Ack = 212,

        [PanelResponse]
        OverrideReserved3_Ack = 213,

        [PanelResponse]
        OverrideInputTzMode2_Ack = 214,

        /// <summary>
        /// ChangeEventReportMode_Ack and AperioCommand_Ack have no nack. Command1 and Command2 go
        /// back to ack/nack pairs at 222–225.
        /// </summary>
        [PanelResponse]
        ChangeEventReportMode_Ack = 220,

        [PanelResponse]
        AperioCommand_Ack = 221,

        [PanelResponse]
        Command1_Ack = 222,

        [PanelResponse]
        Command1_Nack = 223,

        [PanelResponse]
        Command2_Ack = 224,

        [PanelResponse]
        Command2_Nack = 225,
        /*---------------------------------------- */

        [PanelResponse]
        BusyNow_Ack = 240,

        /// <summary>
        /// Codes 240 and 241 form their own band and are not paired with any single request code in
        /// this enum.
        /// </summary>
        [PanelResponse]
        Error2_Ack = 241,                     // length error

        /*---------------------------------------- */

        [PanelCommand]
        Encryped2 = 250, // use AES key established at login
    }
}
