/*
 * Carries the firmware version strings and the Wi-Fi and Ethernet MAC addresses the gateway
 * reports; nothing is parsed here, so every value stays as the gateway's text.
 */
using System.Runtime.Serialization;

namespace ProtectorNet.Lockset.Schlage.Common.DTO.GatewayResponses
{
    [DataContract]
    public class FirmwareVersionsBody
    {
        [DataMember(Name = "main")]
        public string Main { get; set; }

        /// <summary>
        /// The MUC2 only has Main and Bootloader versions. If it is 0.0.0 then it is a MUC2.
        /// </summary>
        [DataMember(Name = "ble2")]
        public string BluetoothModule { get; set; }

        [DataMember(Name = "mainBl")]
        public string MainBootloader { get; set; }

        /// <summary>
        /// Each interface reports its own MAC address under a separate key, and no format is
        /// checked on either.
        /// </summary>
        [DataMember(Name = "macAdr")]
        public string WifiMACAddress { get; set; }

        [DataMember(Name = "ethernetMacAdr")]
        public string EthernetMACAddress { get; set; }
    }
}
