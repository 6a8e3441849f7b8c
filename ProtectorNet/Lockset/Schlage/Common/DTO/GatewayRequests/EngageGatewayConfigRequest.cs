/*
 * Builds the gateway configuration request: a gatewayConfig wrapper holding the general gateway
 * settings and a list of firmware targets for edge devices. The nesting follows the gateway JSON
 * exactly, so the request, the block and the general config must all be set for the settings to
 * appear in the payload.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ProtectorNet.Lockset.Schlage.Common.DTO.GatewayRequests
{
    [DataContract]
    public class EngageGatewayConfigRequest
    {
        [DataMember(Name = "gatewayConfig")]
        public EngageGatewayConfigurationBlock ConfigBlock { get; set; }
    }

    [DataContract]
    public class EngageGatewayConfigurationBlock
    {
        [DataMember(Name = "genGatewayConfig")]
        public EngageGatewayConfig GatewayConfig { get; set; }

        /// <summary>
        /// Each entry names a device model with the firmware version, URL and schedule for it.
        /// GatewayDeviceInfoBody reads this same edgeDeviceFwUrls key back as status objects.
        /// </summary>
        [DataMember(Name = "edgeDeviceFwUrls")]
        public List<EdgeDeviceFirmwareUpdateConfig> EdgeDeviceFirmwareConfig { get; set; }
    }

    [DataContract]
    public class EngageGatewayConfig
    {
        /// <summary>
        /// Covers the writable part of GatewayParametersBody, using the same JSON keys for the
        /// name, host protocol, SSH, clock, daylight saving and firmware settings.
        /// </summary>
        [DataMember(Name = "deviceName")]
        public string DeviceName { get; set; }

        /// <summary>
        /// "HID_MODE" or "ETH_MODE"
        /// </summary>
        [DataMember(Name = "hostProtocol")]
        public string HostProtocol { get; set; }

        [DataMember(Name = "sshEnable")]
        public string SshEnable { get; set; }

        /// <summary>
        /// "20210605T035750"
        /// </summary>
        [DataMember(Name = "rtcTime")]
        public string RtcTime { get; set; }

        [DataMember(Name = "dstEnable")]
        public string DstEnable { get; set; }

        /// <summary>
        /// "02-03-02:00"
        /// </summary>
        [DataMember(Name = "dstStart")]
        public string DstStart { get; set; }

        /// <summary>
        /// "02-10-02:00"
        /// </summary>
        [DataMember(Name = "dstEnd")]
        public string DstEnd { get; set; }

        [DataMember(Name = "fwurl")]
        public string FirmwareUrl { get; set; }

        [DataMember(Name = "fwDwnldTm")]
        public string FirmwareDowloadTime { get; set; }

        [DataMember(Name = "fwImplTm")]
        public string FirmwareImplementTime { get; set; }
    }

    [DataContract]
    public class EdgeDeviceFirmwareUpdateConfig
    {
        [DataMember(Name = "mdl")]
        public string DeviceModelType { get; set; }

        [DataMember(Name = "fwVer")]
        public string FirwareVersion { get; set; }

        [DataMember(Name = "fwurl")]
        public string FirmwareUrl { get; set; }

        [DataMember(Name = "fwDwnldTm")]
        public string FirmwareDowloadTime { get; set; }

        [DataMember(Name = "fwImplTm")]
        public string FirmwareImplementTime { get; set; }
    }
}
