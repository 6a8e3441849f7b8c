/*
 * Reports firmware updates for edge devices behind the gateway. Each entry gives the firmware
 * source, target model, schedule and version, an overall download and update status, and a
 * per-device list keyed by link ID that tracks transfer progress, completion, cancellation and
 * retries for each device.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ProtectorNet.Lockset.Schlage.Common.DTO.GatewayResponses
{
    [DataContract]
    public class EdgeDeviceFirmwareUpdateStatusBody
    {
        [DataMember(Name = "fwurl")]
        public string FirmwareAddress { get; set; }

        [DataMember(Name = "mdl")]
        public string ModelType { get; set; }

        [DataMember(Name = "fwDwnldTm")]
        public string FirmwareDownloadTime { get; set; }

        /// <summary>
        /// Reads the same fwImplTm key that GatewayParametersBody calls FirmwareImplementTime; only
        /// the C# name differs.
        /// </summary>
        [DataMember(Name = "fwImplTm")]
        public string FirmwareTransferTime { get; set; }

        [DataMember(Name = "fwVer")]
        public string FirmwareVersion { get; set; }

        [DataMember(Name = "status")]
        public FirmwareUpdateStatusBody FirmwareUpdateStatus { get; set; }

        [DataMember(Name = "extendedStatus")]
        public List<ExtendedStatusBody> ExtendedFirmwareUpdateStatus { get; set; }
    }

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
        /// <summary>
        /// "link01"
        /// </summary>
        [DataMember(Name = "linkId")]
        public string LinkId { get; set; }

        /// <summary>
        /// "2383388"
        /// </summary>
        [DataMember(Name = "deviceId")]
        public string DeviceID { get; set; }

        [DataMember(Name = "deviceName")]
        public string DeviceName { get; set; }

        /// <summary>
        /// "MTB"
        /// </summary>
        [DataMember(Name = "mdl")]
        public string DeviceModelType { get; set; }

        [DataMember(Name = "fwVer")]
        public string DeviceFirmwareVersion { get; set; }

        /// <summary>
        /// Each device's own update status is kept in this string, separate from the entry-wide
        /// FirmwareUpdateStatusBody.
        /// </summary>
        [DataMember(Name = "fwUpdateStatus")]
        public string DeviceFirmwareUpdateStatus { get; set; }

        [DataMember(Name = "fwUpdateStartTm")]
        public string FirmwareTransferStartTime { get; set; }

        /// <summary>
        /// The percentage arrives as a string, so it must be parsed before any numeric use.
        /// </summary>
        [DataMember(Name = "fwTransferCmpltPercentage")]
        public string FirmwareTransferCompletePercentage { get; set; }

        [DataMember(Name = "fwUpdateCmpltTm")]
        public string FirmwareUpdateCompleteTime { get; set; }

        [DataMember(Name = "fwUpdateCancelTm")]
        public string FirmwareUpdateCancelTime { get; set; }

        /// <summary>
        /// This is a non-nullable uint, so a missing key leaves 0 and a negative number in the JSON
        /// fails to deserialize.
        /// </summary>
        [DataMember(Name = "retries")]
        public uint Retries { get; set; }
    }
}
