/*
 * Maps the gateway's description of itself, as opposed to a linked lock, onto DataContract
 * classes. GatewayDeviceInfoResponse holds one GatewayDeviceInfoBody under "gatewayDeviceInfo".
 * That body groups profile, firmware, Wi-Fi, host parameters, IP interfaces, RSI and IP mode
 * settings, a feature list and firmware URL entries. The classes are property bags with no logic,
 * and the serializer fills them by exact key match, so any section or key the gateway omits stays
 * null or default.
 */
using System.Collections.Generic;

using System.Runtime.Serialization;

namespace ProtectorNet.Lockset.Schlage.Common.DTO.GatewayResponses
{
    /// <summary>
    /// Reply describing the gateway itself rather than a linked lock.
    /// </summary>
    [DataContract]
    public class GatewayDeviceInfoResponse
    {
        /// <summary>
        /// If the top-level key is spelled differently or absent, the whole reply deserializes with
        /// GatewayDeviceInfo left null, so callers should check it before reading sections.
        /// </summary>
        [DataMember(Name = "gatewayDeviceInfo")]
        public GatewayDeviceInfoBody GatewayDeviceInfo { get; set; }
    }

    [DataContract]
    public class GatewayDeviceInfoBody
    {
        /// <summary>
        /// This is the same DeviceProfileBody type that ConfigBody uses for a lock's "dvcProfile",
        /// so changing its members changes both replies.
        /// </summary>
        [DataMember(Name = "dvcProfile")]
        public DeviceProfileBody DeviceProfile { get; set; }

        /// <summary>
        /// Uses the gateway listing type rather than EdgeFirmwareVersionsBody; swapping them would
        /// lose keys that only the gateway sends, such as "ethernetMacAdr".
        /// </summary>
        [DataMember(Name = "fwVer")]
        public FirmwareVersionsBody FirmwareVersions { get; set; }

        /// <summary>
        /// Gateway Wi-Fi settings add "wifiEnable" and carry none of the IP or DNS keys in the
        /// lock-side EdgeWifiSettingsBody.
        /// </summary>
        [DataMember(Name = "wifiStngs")]
        public WifiSettingsBody WifiSettings { get; set; }

        [DataMember(Name = "gatewayParameters")]
        public GatewayParametersBody GatewayParameters { get; set; }

        /// <summary>
        /// One object holds both the Ethernet and the Wi-Fi client addresses, each under its own
        /// key.
        /// </summary>
        [DataMember(Name = "ipv4Interfaces")]
        public IPInterfacesBody IPInterfaces { get; set; }

        /// <summary>
        /// JSON key "gatewayRsiModeConfig" maps to RSIsettings.
        /// </summary>
        [DataMember(Name = "gatewayRsiModeConfig")]
        public GatewayRsiModeConfigBody RSIsettings { get; set; }

        [DataMember(Name = "gatewayIpModeConfig")]
        public GatewayIPModeSettings IpModeSettings { get; set; }

        /// <summary>
        /// Null when the key is absent and empty when the gateway sends an empty array, so both
        /// cases need handling.
        /// </summary>
        [DataMember(Name = "gatewayFeatureList")]
        public List<string> GatewayFeatureList { get; set; }

        /// <summary>
        /// JSON key "edgeDeviceFwUrls" maps to EdgeDevicesFirmwareUpdates.
        /// </summary>
        [DataMember(Name = "edgeDeviceFwUrls")]
        public List<EdgeDeviceFirmwareUpdateStatusBody> EdgeDevicesFirmwareUpdates { get; set; }
    }

    [DataContract]
    public class DeviceProfileBody
    {
        [DataMember(Name = "baseType")]
        public string BaseType { get; set; }

        /// <summary>
        /// Each "ext" entry is a key/value pair, kept in the order the JSON array lists them.
        /// </summary>
        [DataMember(Name = "ext")]
        public List<ExtensionsBody> Extensions { get; set; }
    }

    /// <summary>
    /// Key and Value are public fields, not properties; DataMember applies to both.
    /// </summary>
    [DataContract]
    public class ExtensionsBody
    {
        /// <summary>
        /// As public fields they can be read and assigned directly, but they still serialize only
        /// under the names given here.
        /// </summary>
        [DataMember(Name = "key")]
        public string Key;

        [DataMember(Name = "value")]
        public string Value;
    }

    /// <summary>
    /// Gateway firmware listing; "ble2" is the key used here, while the lock-side listing uses
    /// "ble".
    /// </summary>
    [DataContract]
    public class FirmwareVersionsBody
    {
        [DataMember(Name = "main")]
        public string Main { get; set; }

        [DataMember(Name = "ble2")]
        public string BluetoothModule { get; set; }

        [DataMember(Name = "mainBl")]
        public string MainBootloader { get; set; }

        [DataMember(Name = "macAdr")]
        public string WifiMACAddress { get; set; }

        /// <summary>
        /// Only the gateway listing carries an Ethernet MAC; the lock-side listing has no such key.
        /// </summary>
        [DataMember(Name = "ethernetMacAdr")]
        public string EthernetMACAddress { get; set; }
    }

    /// <summary>
    /// Properties are declared nullable, unlike the lock-side WifiSettingsBody.
    /// </summary>
    [DataContract]
    public class WifiSettingsBody
    {
        /// <summary>
        /// The string? annotations only affect compile-time null checks and do not change what the
        /// serializer reads or writes.
        /// </summary>
        [DataMember(Name = "wifiEnable")]
        public string? WifiEnable { get; set; }

        [DataMember(Name = "ssid")]
        public string? SSID { get; set; }

        /// <summary>
        /// Like the lock-side settings, "psswd" holds the Wi-Fi key as plain text in this body.
        /// </summary>
        [DataMember(Name = "psswd")]
        public string? SecurityKey { get; set; }

        [DataMember(Name = "usrNm")]
        public string? UserName { get; set; }

        [DataMember(Name = "wifiSec")]
        public string? WifiSecurity { get; set; }

        [DataMember(Name = "kyIndx")]
        public string? KeyIndex { get; set; }
    }

    [DataContract]
    public class GatewayParametersBody
    {
        /// <summary>
        /// JSON key "hostProtocol" maps to HostConnectionType.
        /// </summary>
        [DataMember(Name = "hostProtocol")]
        public string? HostConnectionType { get; set; }

        [DataMember(Name = "deviceName")]
        public string? DeviceName { get; set; }

        [DataMember(Name = "mdl")]
        public string? Model { get; set; }

        [DataMember(Name = "mainSn")]
        public string? GatewayMainSerialNumber { get; set; }

        [DataMember(Name = "hwVer")]
        public string? HardwareVersion { get; set; }

        /// <summary>
        /// A string here, as in LockParameters, while ReaderParameters reads the same key as uint.
        /// </summary>
        [DataMember(Name = "daysInUse")]
        public string? DaysInUse { get; set; }

        [DataMember(Name = "gwUpTime")]
        public string? GatewayUptime { get; set; }

        [DataMember(Name = "rtcTime")]
        public string? ClockTime { get; set; }

        [DataMember(Name = "sshEnable")]
        public string? EnableShellDebugPort { get; set; }

        /// <summary>
        /// Because it is a string here, a quoted value deserializes, whereas LockParameters needs a
        /// JSON number for the same key.
        /// </summary>
        [DataMember(Name = "dstEnable")]
        public string? DaylightSavingTime { get; set; }

        [DataMember(Name = "dstStart")]
        public string? DSTStart { get; set; }

        [DataMember(Name = "dstEnd")]
        public string? DSTEnd { get; set; }

        [DataMember(Name = "fwUrl")]
        public string? FirmwareAddress { get; set; }

        /// <summary>
        /// The key is "fwDwnldTm", while LockParameters uses "fwDwnLdTm"; exact key matching treats
        /// them as different names.
        /// </summary>
        [DataMember(Name = "fwDwnldTm")]
        public string? FirmwareDownloadTime { get; set; }

        /// <summary>
        /// Key is "fwImplTm", whereas LockParameters reads "fwImpTm"; the two spellings are not
        /// interchangeable.
        /// </summary>
        [DataMember(Name = "fwImplTm")]
        public string? FirmwareImplementTime { get; set; }

        [DataMember(Name = "updateEdgeDeviceTime")]
        public string? UpdateEdgeDeviceTime { get; set; }

        [DataMember(Name = "mfgDt")]
        public string? MfgDt { get; set; }
    }

    [DataContract]
    public class IPInterfacesBody
    {
        /// <summary>
        /// The "ethernetProperties" key fills a property of type EhternetInterfacesBody, a class
        /// name used as it stands.
        /// </summary>
        [DataMember(Name = "ethernetProperties")]
        public EhternetInterfacesBody EthernetInterfaces { get; set; }

        [DataMember(Name = "wifiClientProperties")]
        public WifiClientPropertiesBody WifiClientProperties { get; set; }
    }

    [DataContract]
    public class EhternetInterfacesBody
    {
        [DataMember(Name = "assignedIpAddr")]
        public string AssignedIPAddress { get; set; }

        [DataMember(Name = "defGatewayIpAddr")]
        public string DefaultGatewayIPAddress { get; set; }

        [DataMember(Name = "netmask")]
        public string NetMask { get; set; }
    }

    /// <summary>
    /// The key "assignedIPAddr" is capitalised differently from the Ethernet "assignedIpAddr", and
    /// keys are matched exactly in DataContract serialization.
    /// </summary>
    [DataContract]
    public class WifiClientPropertiesBody
    {
        /// <summary>
        /// The key "assignedIPAddr" fills GatewayIPAddress, whereas the Ethernet class reads its
        /// address into AssignedIPAddress.
        /// </summary>
        [DataMember(Name = "assignedIPAddr")]
        public string GatewayIPAddress { get; set; }

        [DataMember(Name = "defGatewayIpAddr")]
        public string DefaultGatewayIpAddress { get; set; }

        [DataMember(Name = "netmask")]
        public string Netmask { get; set; }
    }

    /// <summary>
    /// Door addresses are kept as strings, not numbers.
    /// </summary>
    [DataContract]
    public class GatewayRsiModeConfigBody
    {
        /// <summary>
        /// RSD address and the door range bounds are all plain text, so any numeric checks or
        /// comparisons must parse them first.
        /// </summary>
        [DataMember(Name = "rsdAddress")]
        public string RSDAddress { get; set; }

        [DataMember(Name = "lowDoor")]
        public string LowDoorAddress { get; set; }

        [DataMember(Name = "highDoor")]
        public string HighDoorAddress { get; set; }
    }
}
