/*
 * Describes one entry of the gateway link list. It holds the link id and communication status,
 * device name, model, id, MAC address and type, and signal quality. A nested BatteryInfo object
 * holds main and lithium readings as strings.
 */
using System.Runtime.Serialization;

namespace ProtectorNet.Lockset.Schlage.Common.DTO.GatewayResponses
{
    [DataContract]
    public class GatewayLinkListResponseBody
    {
        [DataMember(Name = "linkId")]
        public string LinkId { get; set; }

        [DataMember(Name = "linkCommStatus")]
        public string LinkCommStatus { get; set; }

        [DataMember(Name = "deviceName")]
        public string DeviceName { get; set; }

        [DataMember(Name = "modelType")]
        public string ModelType { get; set; }

        [DataMember(Name = "deviceId")]
        public string DeviceId { get; set; }

        [DataMember(Name = "macAddr")]
        public string MacAddress { get; set; }

        [DataMember(Name = "macType")]
        public string MacType { get; set; }

        /// <summary>
        /// The property is named BatteryVoltage, but it holds a BatteryInfo object with two
        /// readings rather than a single value.
        /// </summary>
        [DataMember(Name = "battV")]
        public BatteryInfo BatteryVoltage { get; set; }

        [DataMember(Name = "signalQuality")]
        public string SignalQuality { get; set; }
    }

    [DataContract]
    public class BatteryInfo
    {
        [DataMember(Name = "main")]
        public string Main { get; set; }

        [DataMember(Name = "li")]
        public string Lithium { get; set; }
    }
}
