/*
 * Reads one edge-device firmware update status from a gateway response: firmware URL, model,
 * download and implement times, version, an overall status object, and a list of extended
 * per-device entries.
 */
using System.Runtime.Serialization;
using System.Collections.Generic;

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
        /// FirmwareTransferTime is read from fwImplTm, the key the request side maps to an
        /// implement time.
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
}
