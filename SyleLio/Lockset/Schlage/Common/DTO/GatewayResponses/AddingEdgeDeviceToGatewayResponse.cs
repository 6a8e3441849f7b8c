/*
 * Holds the result of adding an edge device to a gateway. The link record sits under "linkInfo"
 * with the link id, device id and name, link communication status and model type, and it sits next
 * to the oldRecordsRemoved flag.
 */
using System.Runtime.Serialization;

namespace ProtectorNet.Lockset.Schlage.Common.DTO.GatewayResponses
{
    [DataContract]
    public class AddingEdgeDeviceToGatewayResponse
    {
        [DataMember(Name = "linkInfo")]
        public AddingEdgeDeviceToGatewayResposeBody LinkInfo { get; set; }

        /// <summary>
        /// Set by the web server when adding the lock removed its old door records or links.
        /// </summary>
        [DataMember(Name = "oldRecordsRemoved")]
        public bool OldRecordsRemoved { get; set; }
    }

    [DataContract]
    public class AddingEdgeDeviceToGatewayResposeBody
    {
        [DataMember(Name = "linkId")]
        public string LinkId { get; set; }

        [DataMember(Name = "deviceId")]
        public string DeviceId { get; set; }

        [DataMember(Name = "deviceName")]
        public string DeviceName { get; set; }

        /// <summary>
        /// The wire name is "linkCommStatus" although the property is LinkStatus, so keep the Name
        /// string if you rename the property.
        /// </summary>
        [DataMember(Name = "linkCommStatus")]
        public string LinkStatus { get; set; }

        [DataMember(Name = "modelType")]
        public string ModelType { get; set; }
    }
}
