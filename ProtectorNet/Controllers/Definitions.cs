namespace ProtectorNet.Controllers
{
    /// <summary>
    /// Values run 0 to 3 in order. Cancel is 2 and Toggle is 3.
    /// </summary>
    public enum NewRelayOverrideModes
    {
        Off = 0,
        On,
        Cancel,
        Toggle,
    }

    /// <summary>
    /// Each member is one bit of a byte, for example Valnebex | Cloud = 0x81. The enum is not marked
    /// Flags, so test members with bitwise AND.
    /// </summary>
    public enum PreLoginInfoFlags
    {
        Valnebex = 0x01,
        OSDP = 0x02,
        Reserved = 0x04,
        Reserved2 = 0x08,
        OEMValue1 = 0x10,
        OEMValue2 = 0x20,
        OEMValue3 = 0x40,
        Cloud = 0x80
    }

    /// <summary>
    /// Unset values read as Door, which has the implicit value 0.
    /// </summary>
    public enum RealtimeStatusDeviceType
    {
        Door,
        Input,
        Output,
        Floor
    }

    /// <summary>
    /// Byte-backed command codes. Members are numbered explicitly, so inserting one does not shift
    /// the others. Codes are grouped into blocks: acks 0–10, control 30–34, queries 40–44, sets
    /// 60–63, flash tables 80–104 and overrides 200–222.
    /// </summary>
    public enum ServerPacketType : byte
    {
        // 서버의 클라이언트 버전에 대한 응답 Packet Type
        // (패킷 헤더 93/CA/C1 + 0)
        Null_Ack = 00,

        // Prelogin 응답
        Prelogin_Ack = 01,

        // Prelogin 거부
        Prelogin_Nack = 02,

        // 정상적인 로그인 응답
        Login_Ack = 03,

        // Login 과 Time 설정
        Login_Ack_With_Time = 04,

        // 정상적인 로그아웃 응답
        Logout_Ack = 05,

        // Event 처리하고 응답
        Event_Ack = 06,

        // Time 설정 응답
        TimeDate_Ack = 07,

        // 에러 응답
        Error_Ack = 08,

        // Prelogin 에러 응답
        Prelogin_Error_Ack = 09,

        // Server 존재 여부 확인에 대한 응답
        IsServerThere_Ack = 10,

        // 패널의 강제 로그아웃
        ForcedLogout = 30,

        // Server 가 Panel 이 존재하는지 확인
        IsPanelThere = 31,

        // 화재 시의 명령
        Go_Fire_Alarm_Mode = 32,

        // 화재 시의 명령
        Stop_Fire_Alarm_Mode = 33,
        /// <summary>
        /// FennoLin shares the 30s block with the fire alarm commands.
        /// </summary>
        FennoLin = 34,

        // WhatsYourTime - Server 에서 Panel 의 Time 을 요구
        WhatsYourTime = 40,

        // WhatsYourID - Server 에서 Panel 의 Client Version을 요구
        WhatsYourID = 41,

        // WhatsYourTableVersions - Server 에서 Panel 의 Table Version 을 요구
        WhatsYourTableVersions = 42,

        // WhatsYourBootloaderVersion - Server 에서 Panel 의 Bootloader Version 을 요구
        WhatsYourBootloaderVersion = 43,
        /// <summary>
        /// Reads door security levels; HeresYourNewDoorSecurityLevels (63) writes them.
        /// </summary>
        WhatsYourDoorSecurityLevels = 44,

        // HeresYourNewTime
        HeresYourNewTime = 60,

        // HeresYourNewID
        HeresYourNewID = 61,

        // HeresYourNewTableVersions
        HeresYourNewTableVersions = 62,
        HeresYourNewDoorSecurityLevels = 63,

        // Flash Update
        UpdateFlashUserTable = 80,
        /// <summary>
        /// Flash table update codes run without gaps from 80 through 104.
        /// </summary>
        UpdateFlashUserFloorTable = 81,
        UpdateFlashUserTzTable = 82,
        UpdateFlashUserHgTable = 83,
        UpdateFlashUserHtzTable = 84,
        UpdateFlashDoorCfgTable = 85,
        UpdateFlashDoorTzTable = 86,
        UpdateFlashDoorHgTable = 87,
        UpdateFlashDoorHtzTable = 88,
        UpdateFlashDoorOtzTable = 89,
        UpdateFlashReaderCfgTable = 90,
        UpdateFlashIOCfgTable = 91,
        UpdateFlashPanelCfgTable = 92,
        UpdateFlashDeviceCfgBundleTable = 93,
        UpdateFlashFloorTzTable = 94,
        UpdateFlashDeviceHgTable = 95,
        UpdateFlashFloorHtzTable = 96,
        UpdateFlashElevatorOtzTable = 97,
        UpdateFlashInputTzTable = 98,
        UpdateFlashInputHtzTable = 99,
        UpdateFlashOutputTzTable = 100,
        UpdateFlashOutputHtzTable = 101,
        UpdateFlashActionCfgBundleTable = 102,
        UpdateFlashNotUsed126Table = 103,
        UpdateFlashNotUsed127Table = 104,

        // LMX500 F/W 업데이트
        UpdateFirmware = 130,

        // LMX500 부트 로더 업데이트
        UpdateBootLoader = 131,
        /// <summary>
        /// Code 132 is skipped; live update uses 133.
        /// </summary>
        LiveUpdateCommand = 133,

        // SendMeUserTableInfo
        SendMeUserTableInfo = 140,

        // SendMeUserTable - Flash에 저장(N Page에 대한 한 Packet 씩)
        // 이후 바로 SendNextPackets 명령.
        SendMeUserTable = 141,

        // 연결된 기기와의 Flash 내용 통신
        SendMeFlashContents = 142,
        /// <summary>
        /// Together with 140–142 and 148, these make up the request block 140–148.
        /// </summary>
        SendMeRelayStatus2 = 143,
        SendMeDoorTzModeOverrideStatus2 = 144,
        SendMeDisplayStatus = 145,
        SendMeAllChanges = 146,
        StopSendingMeAllChanges = 147,
        SendMeTableValidation = 148, // 사용자 테이블 Validation 결과 요청


        /// <summary>
        /// The three forced erase commands take 180–182.
        /// </summary>
        ForcedFlashBankErase = 180,
        ForcedFlashChipErase = 181,
        ForcedFlash2EventErase = 182,

        // APB Command - Server 가 사용자 Command 를 요청
        ApbCommand = 190,

        // Server 가 Panel 의 Relay 처리 요청
        RelayCommand = 191,

        // Server 가 Panel 의 User 처리 요청
        UserControlCommand = 192,

        // F/W Version 1.0.1.3에 추가된 명령
        OverrideRelay = 200,
        /// <summary>
        /// The second set of override commands continues the 200 block through 211.
        /// </summary>
        OverrideDoorTzMode = 201,
        OverrideLcd = 202,
        OverrideOneRelay = 203,
        OverrideOneDoorTzMode = 204,

        // F/W Version 1.0.1.37에 추가된 명령
        OverrideRelay2 = 205,
        OverrideDoorTzMode2 = 206,
        GeneralCommand = 207,
        OverrideReserved2 = 208,
        OverrideFloorTzMode = 209,
        OverrideReserved3 = 210,

        // F/W Version 1.0.1.57에 추가된 명령
        OverrideInputTzMode2 = 211,

        // F/W Version 1.1.0.9에 추가된 명령
        ChangeEventReportMode = 220,

        // F/W Version 1.1.0.10에 추가된 명령
        AperioCommand = 221,

        // F/W Version 1.1.0.12에 추가된 명령
        Command2 = 222,


        /// <summary>
        /// 250 is the highest code and sits outside all the command blocks.
        /// </summary>
        Encrypted = 250
    }

    // When we requested all device status (command #146),
    // we can find out one of these error codes in some devices.
    public enum SlaveDevicePacketErrorCode : byte
    {
        Slave_PacketError_None = 0,
        Slave_PacketError_TooShort = 1,
        Slave_PacketError_BccMismatch = 2,
        Slave_PacketError_DataLengthMismatch = 3,
        Slave_PacketError_MsgIdMismatch = 4,
        Slave_PacketError_DevTypeMismatch = 5
    }

    /// <summary>
    /// Byte-backed. Zero is Unknown, and Normal is 3.
    /// </summary>
    public enum SystemPowerStatus : byte
    {
        Unknown = 0,
        TooLow = 1,
        TooHigh = 2,
        Normal = 3
    }
}
