/*
 * Holds the general gateway parameters from the device-information reply: connection mode,
 * identity, clock and daylight-saving settings, and the firmware schedule. All values are strings,
 * so counters such as days in use and uptime, and on/off flags, arrive unparsed.
 */
using System.Runtime.Serialization;

namespace ProtectorNet.Lockset.Schlage.Common.DTO.GatewayResponses
{
    [DataContract]
    public class GatewayParametersBody
    {
        /// <summary>
        /// "HID_MODE", "ETH_MODE", or "WIFI_MODE"
        /// </summary>
        [DataMember(Name = "hostProtocol")]
        public string HostConnectionType { get; set; }

        [DataMember(Name = "deviceName")]
        public string DeviceName { get; set; }

        /// <summary>
        /// "ENGAGE_MUC"
        /// </summary>
        [DataMember(Name = "mdl")]
        public string Model { get; set; }

        [DataMember(Name = "mainSn")]
        public string GatewayMainSerialNumber { get; set; }

        [DataMember(Name = "hwVer")]
        public string HardwareVersion { get; set; }

        [DataMember(Name = "daysInUse")]
        public string DaysInUse { get; set; }

        [DataMember(Name = "gwUpTime")]
        public string GatewayUptime { get; set; }

        /// <summary>
        /// Same rtcTime key that both configuration requests use when they write the clock.
        /// </summary>
        [DataMember(Name = "rtcTime")]
        public string ClockTime { get; set; }

        [DataMember(Name = "sshEnable")]
        public string EnableShellDebugPort { get; set; }

        [DataMember(Name = "dstEnable")]
        public string DaylightSavingTime { get; set; }

        [DataMember(Name = "dstStart")]
        public string DSTStart { get; set; }

        [DataMember(Name = "dstEnd")]
        public string DSTEnd { get; set; }

        /// <summary>
        /// The JSON key here is fwUrl, while the request and edge-device types use fwurl.
        /// Newtonsoft ignores case when reading, so either spelling matches, but
        /// DataContractSerializer matches case exactly.
        /// </summary>
        [DataMember(Name = "fwUrl")]
        public string FirmwareAddress { get; set; }

        [DataMember(Name = "fwDwnldTm")]
        public string FirmwareDownloadTime { get; set; }

        [DataMember(Name = "fwImplTm")]
        public string FirmwareImplementTime { get; set; }

        [DataMember(Name = "updateEdgeDeviceTime")]
        public string UpdateEdgeDeviceTime { get; set; }

        [DataMember(Name = "mfgDt")]
        public string MfgDt { get; set; }
    }
}
