/*
 * Models a gateway scan response: a list of ScanGatewayResponseBody entries, each with signal
 * quality, model type, device name and main serial number strings.
 */
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace ProtectorNet.Lockset.Schlage.Common.DTO.GatewayResponses
{
    [DataContract]
    public class ScanGatewayResponse
    {
        /// <summary>
        /// GatewayScanList is a public field, not a property. DataMember applies to fields too, so
        /// it still serializes.
        /// </summary>
        [DataMember(Name = "gatewayScanList")]
        public List<ScanGatewayResponseBody> GatewayScanList;
    }

    [DataContract]
    public class ScanGatewayResponseBody
    {
        [DataMember(Name = "signalQuality")]
        public string SignalQuality { get; set; }

        [DataMember(Name = "modelType")]
        public string ModelType { get; set; }

        [DataMember(Name = "deviceName")]
        public string DeviceName { get; set; }

        [DataMember(Name = "mainSn")]
        public string MainSerialNumber { get; set; }
    }
}
