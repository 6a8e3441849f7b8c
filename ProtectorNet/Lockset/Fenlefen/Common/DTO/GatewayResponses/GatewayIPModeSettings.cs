/*
 * Describes how the gateway gets its network settings in IP mode, with its addressing, DNS
 * servers, server endpoints and keep-alive, all kept as strings.
 */
using System.Runtime.Serialization;

namespace ProtectorNet.Lockset.Schlage.Common.DTO.GatewayResponses
{
    [DataContract]
    public class GatewayIPModeSettings
    {
        /// <summary>
        /// "STATIC_IP", "DHCP", or "DHCP_AUTOIP"
        /// </summary>
        [DataMember(Name = "discoveryMethod")]
        public string GatewayDiscoveryMethod { get; set; }

        /// <summary>
        /// The fixed address is written under fixedIpAddr, while the address actually in use is
        /// reported separately under ipv4Interfaces as assignedIpAddr.
        /// </summary>
        [DataMember(Name = "fixedIpAddr")]
        public string StaticIPAddress { get; set; }

        [DataMember(Name = "defGatewayIpAddr")]
        public string DefaultGatewayIPAddress { get; set; }

        [DataMember(Name = "netmask")]
        public string NetMask { get; set; }

        [DataMember(Name = "ipDnsAddr")]
        public string IPDnsService { get; set; }

        [DataMember(Name = "altDnsAddr")]
        public string AlternateIpDnsService { get; set; }

        [DataMember(Name = "ipServerURL")]
        public string IpServerURL { get; set; }

        [DataMember(Name = "caServerURL")]
        public string CAServerURL { get; set; }

        /// <summary>
        /// No unit or range is applied here; the string passes through as received.
        /// </summary>
        [DataMember(Name = "wsKeepAlive")]
        public string KeepAliveTime { get; set; }
    }
}
