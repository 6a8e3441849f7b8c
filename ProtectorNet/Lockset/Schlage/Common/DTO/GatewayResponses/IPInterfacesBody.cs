/*
 * Splits the reported IP state into an Ethernet block and a Wi-Fi client block. Each block gives
 * the assigned address, default gateway and netmask as strings, and a missing block stays null.
 */
using System.Runtime.Serialization;

namespace ProtectorNet.Lockset.Schlage.Common.DTO.GatewayResponses
{
    [DataContract]
    public class IPInterfacesBody
    {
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

        /// <summary>
        /// "255.255.255.0"
        /// </summary>
        [DataMember(Name = "netmask")]
        public string NetMask { get; set; }
    }

    [DataContract]
    public class WifiClientPropertiesBody
    {
        /// <summary>
        /// The key is assignedIPAddr with a capital IP, unlike the Ethernet block's assignedIpAddr;
        /// serializers that match case exactly treat these as different names.
        /// </summary>
        [DataMember(Name = "assignedIPAddr")]
        public string GatewayIPAddress { get; set; }

        [DataMember(Name = "defGatewayIpAddr")]
        public string DefaultGatewayIpAddress { get; set; }

        [DataMember(Name = "netmask")]
        public string Netmask { get; set; }
    }
}
