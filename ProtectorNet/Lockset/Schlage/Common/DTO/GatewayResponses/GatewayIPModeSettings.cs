/*
 * Carries a gateway's network settings as received. It holds the discovery method, netmask,
 * default gateway, static address, primary and alternate DNS, server URLs and a keep-alive value.
 * Each one is a string under its short JSON key.
 */
using System.Runtime.Serialization;

namespace ProtectorNet.Lockset.Schlage.Common.DTO.GatewayResponses
{
    [DataContract]
    public class GatewayIPModeSettings
    {
        [DataMember(Name = "discoveryMethod")]
        public string GatewayDiscoveryMethod { get; set; }

        [DataMember(Name = "netmask")]
        public string NetMask { get; set; }

        [DataMember(Name = "defGatewayIpAddr")]
        public string DefaultGatewayIPAddress { get; set; }

        [DataMember(Name = "fixedIpAddr")]
        public string StaticIPAddress { get; set; }

        [DataMember(Name = "ipDnsAddr")]
        public string IPDnsService { get; set; }

        [DataMember(Name = "altDnsAddr")]
        public string AlternateIpDnsService { get; set; }

        [DataMember(Name = "ipServerURL")]
        public string IpServerURL { get; set; }

        [DataMember(Name = "caServerURL")]
        public string CAServerURL { get; set; }

        /// <summary>
        /// KeepAliveTime is also a string, so any numeric use of it needs parsing first.
        /// </summary>
        [DataMember(Name = "wsKeepAlive")]
        public string KeepAliveTime { get; set; }

    }
}
