/*
 * Reads the gateway's RSI mode settings: an RSD address and the low and high door addresses, all
 * as strings, with no range checked between them.
 */
using System.Runtime.Serialization;

namespace ProtectorNet.Lockset.Schlage.Common.DTO.GatewayResponses
{
    [DataContract]
    public class GatewayRsiModeConfigBody
    {
        [DataMember(Name = "rsdAddress")]
        public string RSDAddress { get; set; }

        [DataMember(Name = "lowDoor")]
        public string LowDoorAddress { get; set; }

        [DataMember(Name = "highDoor")]
        public string HighDoorAddress { get; set; }
    }
}
