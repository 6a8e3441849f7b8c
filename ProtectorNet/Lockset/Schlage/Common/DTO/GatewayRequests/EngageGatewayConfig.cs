/*
 * Shapes the gateway configuration request. EngageGatewayConfigRequest wraps an
 * EngageGatewayConfigurationBlock under "gatewayConfig". That block pairs one general
 * EngageGatewayConfig with a list of EdgeDeviceFirmwareUpdateConfig entries. The general block
 * holds the device name, host protocol, SSH and daylight-saving settings, clock time, and the
 * gateway's own firmware URL and times, all as strings. Each edge-device entry names a model and
 * firmware version together with its own URL and times.
 */
using System.Runtime.Serialization;
using System.Collections.Generic;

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

        [DataMember(Name = "edgeDeviceFwUrls")]
        public List<EdgeDeviceFirmwareUpdateConfig> EdgeDeviceFirmwareConfig { get; set; }
    }

    [DataContract]
    public class EngageGatewayConfig
    {
        [DataMember(Name = "deviceName")]
        public string DeviceName { get; set; }

        [DataMember(Name = "hostProtocol")]
        public string HostProtocol { get; set; }

        [DataMember(Name = "sshEnable")]
        public string SshEnable { get; set; }

        [DataMember(Name = "rtcTime")]
        public string RtcTime { get; set; }

        [DataMember(Name = "dstEnable")]
        public string DstEnable { get; set; }

        [DataMember(Name = "dstStart")]
        public string DstStart { get; set; }

        [DataMember(Name = "dstEnd")]
        public string DstEnd { get; set; }

        /// <summary>
        /// The gateway block and each edge-device entry share the keys fwurl, fwDwnldTm and
        /// fwImplTm, so identical JSON names appear at two nesting levels and are told apart only
        /// by where they sit.
        /// </summary>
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
