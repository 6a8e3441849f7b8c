/*
 * Defines the two status shapes nested in a firmware update status response.
 * FirmwareUpdateStatusBody holds download and update state strings. ExtendedStatusBody reports
 * per-device progress: link and device identifiers, model, version, status, start, completion and
 * cancel times, and a retry count.
 */
using System.Runtime.Serialization;

namespace ProtectorNet.Lockset.Schlage.Common.DTO.GatewayResponses
{
    [DataContract]
    public class FirmwareUpdateStatusBody
    {
        [DataMember(Name = "fwDwnld")]
        public string FirmwareDownloadStatus { get; set; }

        [DataMember(Name = "fwUpdate")]
        public string FirmwareUpdateStatus { get; set; }

    }

    [DataContract]
    public class ExtendedStatusBody
    {
        [DataMember(Name = "linkId")]
        public string LinkId { get; set; }

        [DataMember(Name = "deviceId")]
        public string DeviceID { get; set; }

        [DataMember(Name = "deviceName")]
        public string DeviceName { get; set; }

        [DataMember(Name = "mdl")]
        public string DeviceModelType { get; set; }

        [DataMember(Name = "fwVer")]
        public string DeviceFirmwareVersion { get; set; }

        [DataMember(Name = "fwUpdateStatus")]
        public string DeviceFirmwareUpdateStatus { get; set; }

        [DataMember(Name = "fwUpdateStartTm")]
        public string FirmwareTransferStartTime { get; set; }

        /// <summary>
        /// The completion percentage arrives as a string, so a caller must parse it before doing
        /// arithmetic.
        /// </summary>
        [DataMember(Name = "fwTransferCmpltPercentage")]
        public string FirmwareTransferCompletePercentage { get; set; }

        [DataMember(Name = "fwUpdateCmpltTm")]
        public string FirmwareUpdateCompleteTime { get; set; }

        [DataMember(Name = "fwUpdateCancelTm")]
        public string FirmwareUpdateCancelTime { get; set; }

        /// <summary>
        /// Retries is a non-nullable uint, so a response without this key leaves it at zero.
        /// </summary>
        [DataMember(Name = "retries")]
        public uint Retries { get; set; }
    }
}
