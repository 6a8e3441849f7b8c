/*
 * Models the configuration record of one edge device. EdgeDeviceParams wraps a body under
 * "edgeDevice" holding a link id and a ConfigBody, which groups battery info, firmware versions,
 * current Wi-Fi settings, a new access-point setup, lock parameters, reader parameters and a
 * device profile. Each member maps to a short wire name through DataMember, so properties can be
 * renamed freely but the Name strings must stay the same to keep the payload format. Most values
 * are strings, and a few are uint or int counters and delays.
 */
using System;

using System.Runtime.Serialization;

namespace ProtectorNet.Lockset.Schlage.Common.DTO.GatewayResponses
{
    [DataContract]
    public class EdgeDeviceParams
    {
        [DataMember(Name = "edgeDevice")]
        public EdgeDeviceParamsBody EdgeDevice { get; set; }
    }

    [DataContract]
    public class EdgeDeviceParamsBody
    {
        [DataMember(Name = "linkId")]
        public string LinkId { get; set; }

        [DataMember(Name = "config")]
        public ConfigBody Config { get; set; }
    }

    /// <summary>
    /// Each section is a separate nested object. A section missing from the payload stays null
    /// after deserialization, so check it before reading its members.
    /// </summary>
    [DataContract]
    public class ConfigBody
    {
        // Edge Device Info
        [DataMember(Name = "battV")]
        public BatteryInfo BatteryVoltage { get; set; }

        [DataMember(Name = "fwVer")]
        public EdgeFirmwareVersionsBody FirmwareVersions { get; set; }

        [DataMember(Name = "wifiStngs")]
        public EdgeWifiSettingsBody WifiSettings { get; set; }

        /// <summary>
        /// Holds the new access-point values under "apCfgNew", kept apart from the current values
        /// in WifiSettings.
        /// </summary>
        [DataMember(Name = "apCfgNew")]
        public NewAccessPointConfifBody NewAccessPointConfig { get; set; }

        [DataMember(Name = "lockPrmtrs")]
        public LockParameters LockParameters { get; set; }

        [DataMember(Name = "rdrPrmtrs")]
        public ReaderParameters ReaderParameters { get; set; }

        [DataMember(Name = "dvcProfile")]
        public DeviceProfileBody DeviceProfile { get; set; }
    }
    

    // EDGE Device Params
    [DataContract]
    public class EdgeFirmwareVersionsBody
    {
        /// <summary>
        /// Each version is an opaque string, one per module, plus the bootloader versions and the
        /// recovery firmware version. None of them is parsed or compared here.
        /// </summary>
        [DataMember(Name = "lock")]
        public string Lock { get; set; }

        [DataMember(Name = "main")]
        public string Main { get; set; }

        [DataMember(Name = "credRdr")]
        public string CredentialReader { get; set; }

        [DataMember(Name = "ble")]
        public string BluetoothModule { get; set; }

        [DataMember(Name = "wifi")]
        public string WifiModule { get; set; }

        [DataMember(Name = "mainBl")]
        public string MainBootloader { get; set; }

        [DataMember(Name = "credRdrBl")]
        public string CredentialReaderBootLoader { get; set; }

        /// <summary>
        /// The Wi-Fi MAC address sits in this version group even though it is an address and not a
        /// version.
        /// </summary>
        [DataMember(Name = "macAdr")]
        public string WifiMacAddress { get; set; }

        [DataMember(Name = "recoveryFwVer")]
        public string SafeModeRecoveryFwVersion { get; set; }
    }

    [DataContract]
    public class EdgeWifiSettingsBody
    {
        [DataMember(Name = "ssid")]
        public string SSID { get; set; }

        /// <summary>
        /// The wire name "psswd" maps to SecurityKey, so search by the wire name when you trace
        /// this value through payloads.
        /// </summary>
        [DataMember(Name = "psswd")]
        public string SecurityKey { get; set; }

        [DataMember(Name = "usrNm")]
        public string UserName { get; set; }

        [DataMember(Name = "wifiSec")]
        public string WifiSecurity { get; set; }

        [DataMember(Name = "kyIndx")]
        public string KeyIndex { get; set; }

        [DataMember(Name = "dscvryTyp")]
        public string DiscoveryType { get; set; }

        [DataMember(Name = "srcCnn")]
        public string SecureConnection { get; set; }

        /// <summary>
        /// Carries a DataMember attribute, so both DataContractSerializer and
        /// Newtonsoft.Json read and write it as "Ip".
        /// </summary>
        [DataMember(Name = "Ip")]
        public string Ip { get; set; }

        [DataMember(Name = "ipDNS")]
        public string IPDnsService { get; set; }
    }

    /// <summary>
    /// The string flag "apCfgNewEn" goes with the "...New" fields and the "apCfgNewStrtTm" start
    /// time to describe the replacement access point.
    /// </summary>
    [DataContract]
    public class NewAccessPointConfifBody
    {
        [DataMember(Name = "apCfgNewEn")]
        public string NewApConfigEnable { get; set; }

        [DataMember(Name = "ssidNew")]
        public string NewSSID { get; set; }

        [DataMember(Name = "psswdNew")]
        public string NewApPassword { get; set; }

        [DataMember(Name = "usrNmNew")]
        public string NewApUserName { get; set; }

        [DataMember(Name = "wifiSecNew")]
        public string NewWifiSecurity { get; set; }

        [DataMember(Name = "apCfgNewStrtTm")]
        public string ConfigStartTime { get; set; }
    }

    /// <summary>
    /// Mixes types. The members relock, doorProp, ada, lockId and the two Wi-Fi retry values are
    /// uint, firstManIn and dstEnable are int, and the rest are strings. A numeric member left out
    /// of the payload reads as 0, so 0 can't be told apart from a missing value.
    /// </summary>
    [DataContract]
    public class LockParameters
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "mdl")]
        public string Model { get; set; }

        [DataMember(Name = "lckMode")]
        public string LockMode { get; set; }

        [DataMember(Name = "lckSn")]
        public string LockSerialNumber { get; set; }

        /// <summary>
        /// The same wire name "mainSn" is used for MainSerialNumber in the HMAC body's general
        /// parameters.
        /// </summary>
        [DataMember(Name = "mainSn")]
        public string MainSerialNumber { get; set; }

        [DataMember(Name = "mfgDt")]
        public string MfgDate { get; set; }

        /// <summary>
        /// Here "daysInUse" is a string, while ReaderParameters maps the same wire name to uint, so
        /// the same field must fit both types.
        /// </summary>
        [DataMember(Name = "daysInUse")]
        public string DaysInUse { get; set; }

        [DataMember(Name = "hwVer")]
        public string HardwareVersion { get; set; }

        [DataMember(Name = "rtcTime")]
        public string ClockTime { get; set; }

        [DataMember(Name = "type")]
        public string Type { get; set; }

        /// <summary>
        /// A negative number in the payload for this or any other uint member can't convert and
        /// makes deserialization fail.
        /// </summary>
        [DataMember(Name = "relock")]
        public uint Relock { get; set; }

        [DataMember(Name = "doorProp")]
        public uint DoorPropDelay { get; set; }

        [DataMember(Name = "ada")]
        public uint ADADelay { get; set; }

        [DataMember(Name = "firstManIn")]
        public int FirstManIn { get; set; }

        [DataMember(Name = "dstEnable")]
        public int DayLightSavingsTimeEnable { get; set; }

        [DataMember(Name = "battFail")]
        public string BatteryFailState { get; set; }

        /// <summary>
        /// The DST start and end values are strings, so their format is not checked here.
        /// </summary>
        [DataMember(Name = "dstStart")]
        public string DSTStart { get; set; }

        [DataMember(Name = "dstEnd")]
        public string DSTEnd { get; set; }

        [DataMember(Name = "dbDwnldTm")]
        public string NextDbDownloadTime { get; set; }

        [DataMember(Name = "fwUrl")]
        public string FirmwareAddress { get; set; }

        [DataMember(Name = "fwDwnLdTm")]
        public string FirmwareDownloadTime { get; set; }

        [DataMember(Name = "fwImpTm")]
        public string FirmwareUpdateTime { get; set; }

        [DataMember(Name = "nxtDbVerTS")]
        public string NextDBVersionTimeStamp { get; set; }

        [DataMember(Name = "wifiAlertEn")]
        public string WifiAlertEnable { get; set; }

        /// <summary>
        /// This is the only array member. If "wifiAlertSel" is absent it stays null, not empty.
        /// </summary>
        [DataMember(Name = "wifiAlertSel")]
        public string[] WifiAlertSelection { get; set; }

        [DataMember(Name = "blinkIntLed")]
        public string BlinkInteriorLED { get; set; }

        [DataMember(Name = "rapidBlink")]
        public string PrivacyRapidBlink { get; set; }

        [DataMember(Name = "hwCfg")]
        public string HardwareConfig { get; set; }

        [DataMember(Name = "lockId")]
        public uint LockId { get; set; }

        [DataMember(Name = "dpsEn")]
        public string DPSAuditEnable { get; set; }

        [DataMember(Name = "dbUpdateStatus")]
        public string DBUpdateStatus { get; set; }

        [DataMember(Name = "invCrdAudEn")]
        public string InvalidCardAudit { get; set; }

        [DataMember(Name = "auditIDEn")]
        public string AuditIdEnable { get; set; }

        /// <summary>
        /// The retry interval and retry count are uint, so 0 is both the value for a missing field
        /// and a valid setting.
        /// </summary>
        [DataMember(Name = "wifiDwnldRtyTmIntv")]
        public uint WifiDownloadRetryInterval { get; set; }

        [DataMember(Name = "wifiDwnldRtyCnt")]
        public uint WifiDownloadRetryCounter { get; set; }

        [DataMember(Name = "blkCnstr")]
        public string PreventConstructionMode { get; set; }
    }

    /// <summary>
    /// Holds the reader's settings and identity. The prox and 14443/15693 member names keep the
    /// abbreviations of their wire names.
    /// </summary>
    [DataContract]
    public class ReaderParameters
    {
        [DataMember(Name = "bprEn")]
        public string BeeperEnable { get; set; }

        [DataMember(Name = "rdrSense")]
        public string ReaderSensitivity { get; set; }

        /// <summary>
        /// This is uint here, unlike the string "daysInUse" in LockParameters, so a fractional,
        /// negative or non-numeric value fails to read.
        /// </summary>
        [DataMember(Name = "daysInUse")]
        public uint DaysInUse { get; set; }

        [DataMember(Name = "sn")]
        public string SerialNumber { get; set; }

        [DataMember(Name = "hwVer")]
        public string HWVersion { get; set; }

        [DataMember(Name = "mfgDt")]
        public string ManufactureDate { get; set; }

        [DataMember(Name = "configCrdPrsntd")]
        public string ConfigCardPresentedStatus { get; set; }

        [DataMember(Name = "proxConfHID")]
        public string ProxConfHID { get; set; }

        [DataMember(Name = "proxConfGECASI")]
        public string ProxConfGECASI { get; set; }

        [DataMember(Name = "proxConfGE4001")]
        public string ProxConfGE4001 { get; set; }

        [DataMember(Name = "proxConfGE4002")]
        public string ProxConfGE4002 { get; set; }

        [DataMember(Name = "proxConfAWID")]
        public string ProxConfAWID { get; set; }

        [DataMember(Name = "uid14443")]
        public string Uid14443 { get; set; }

        [DataMember(Name = "mi14443")]
        public string Mi14443 { get; set; }

        [DataMember(Name = "mip14443")]
        public string Mip14443 { get; set; }

        [DataMember(Name = "noc14443")]
        public string Noc14443 { get; set; }

        [DataMember(Name = "uid15693")]
        public string Uid15693 { get; set; }

        [DataMember(Name = "iClsUID40b")]
        public string IClsUID40b { get; set; }

        [DataMember(Name = "iClsFrmt")]
        public string IClsFrmt { get; set; }

        [DataMember(Name = "customKeyPrsntd")]
        public string CustomKeyPresented { get; set; }
    }
}
