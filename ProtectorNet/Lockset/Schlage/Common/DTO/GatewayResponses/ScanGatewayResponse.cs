/*
 * Holds two unrelated replies: the list of gateways found by a scan, and the progress of a
 * database download, where download and processing are tracked as separate percentages.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ProtectorNet.Lockset.Schlage.Common.DTO.GatewayResponses
{
    [DataContract]
    public class ScanGatewayResponse
    {
        [DataMember(Name = "gatewayScanList")]
        public List<ScanGatewayResponseBody> GatewayScanList;
    }

    [DataContract]
    public class DbDownloadStatusResponse
    {
        /// <summary>
        /// Public field with a lowercase name; the JSON key comes from DataMember, so the C# name
        /// does not change the wire format.
        /// </summary>
        [DataMember(Name = "downloadStatus")]
        public DownloadStatusResponseBody downloadStatus;
    }

    [DataContract]
    public class DownloadStatusResponseBody
    {
        /// <summary>
        /// Nullable, so a reply without a status leaves null instead of a default value.
        /// </summary>
        [DataMember(Name = "status")]
        public DbDownloadStatus? Status { get; set; }

        /// <summary>
        /// Plain ints: an absent key reads as 0, which cannot be told apart from real zero
        /// progress.
        /// </summary>
        [DataMember(Name = "downloadPercentComplete")]
        public int DownloadPercentComplete { get; set; }

        [DataMember(Name = "processPercentComplete")]
        public int ProcessPercentComplete { get; set; }
    }

    [DataContract]
    public class ScanGatewayResponseBody
    {
        [DataMember(Name = "signalQuality")]
        public string SignalQuality { get; set; }

        /// <summary>
        /// "ENGAGE_MUC"
        /// </summary>
        [DataMember(Name = "modelType")]
        public string ModelType { get; set; }

        [DataMember(Name = "deviceName")]
        public string DeviceName { get; set; }

        [DataMember(Name = "mainSn")]
        public string MainSerialNumber { get; set; }

        [DataMember(Name = "oldDoorName")]
        public string OldDoorName { get; set; }

        [DataMember(Name = "oldDoorGatewayName")]
        public string OldDoorGatewayName { get; set; }
    }
}
