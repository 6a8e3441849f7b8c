/*
 * Describes one linked device in the link list: its link ID, communication status, identity, radio
 * address type, battery readings and signal quality.
 */
using System.Runtime.Serialization;

namespace ProtectorNet.Lockset.Schlage.Common.DTO.GatewayResponses
{
    [DataContract]
    public class GatewayLinkListResponseBody
    {
        /// <summary>
        /// "link01"
        /// </summary>
        [DataMember(Name = "linkId")]
        public string LinkId { get; set; }

        [DataMember(Name = "linkCommStatus")]
        public string LinkCommStatus { get; set; }

        [DataMember(Name = "deviceName")]
        public string DeviceName { get; set; }

        /// <summary>
        /// "AD400"
        /// </summary>
        [DataMember(Name = "modelType")]
        public string ModelType { get; set; }

        /// <summary>
        /// "Lockset"
        /// </summary>
        [DataMember(Name = "deviceType")]
        public string DeviceType { get; set; }

        /// <summary>
        /// "102390928"
        /// </summary>
        [DataMember(Name = "deviceId")]
        public string DeviceId { get; set; }

        [DataMember(Name = "macAddr")]
        public string MacAddress { get; set; }

        /// <summary>
        /// "BLE"
        /// </summary>
        [DataMember(Name = "macType")]
        public string MacType { get; set; }

        /// <summary>
        /// battV holds an object, not a single voltage, with separate main and lithium readings,
        /// each a string.
        /// </summary>
        [DataMember(Name = "battV")]
        public BatteryInfo BatteryVoltage { get; set; }

        [DataMember(Name = "signalQuality")]
        public string SignalQuality { get; set; }

        /// <summary>
        /// Being a bool, a missing hasDoor key reads as false, the same as a device reported
        /// without a door.
        /// </summary>
        [DataMember(Name = "hasDoor")]
        public bool HasDoor { get; set; }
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
