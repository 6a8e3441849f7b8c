/*
 * Maps the gateway's device-information reply into typed sections, one object per JSON block:
 * profile, firmware versions, Wi-Fi, general parameters, IP interfaces, RSI and IP mode settings,
 * feature names and edge-device firmware status. Every member is a reference type, so any block
 * the reply omits stays null.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ProtectorNet.Lockset.Schlage.Common.DTO.GatewayResponses
{
    [DataContract]
    public class GatewayDeviceInfoBody
    {
        [DataMember(Name = "dvcProfile")]
        public DeviceProfileBody DeviceProfile { get; set; }

        [DataMember(Name = "fwVer")]
        public FirmwareVersionsBody FirmwareVersions { get; set; }

        [DataMember(Name = "wifiStngs")]
        public WifiSettingsBody WifiSettings { get; set; }

        [DataMember(Name = "gatewayParameters")]
        public GatewayParametersBody GatewayParameters { get; set; }

        [DataMember(Name = "ipv4Interfaces")]
        public IPInterfacesBody IPInterfaces { get; set; }

        [DataMember(Name = "gatewayRsiModeConfig")]
        public GatewayRsiModeConfigBody RSIsettings { get; set; }

        [DataMember(Name = "gatewayIpModeConfig")]
        public GatewayIPModeSettings IpModeSettings { get; set; }

        [DataMember(Name = "gatewayFeatureList")]
        public List<string> GatewayFeatureList { get; set; }

        /// <summary>
        /// Uses the same edgeDeviceFwUrls key that the gateway configuration request writes, but
        /// here each entry is read as a status object rather than an
        /// EdgeDeviceFirmwareUpdateConfig.
        /// </summary>
        [DataMember(Name = "edgeDeviceFwUrls")]
        public List<EdgeDeviceFirmwareUpdateStatusBody> EdgeDevicesFirmwareUpdates { get; set; }
    }
}
