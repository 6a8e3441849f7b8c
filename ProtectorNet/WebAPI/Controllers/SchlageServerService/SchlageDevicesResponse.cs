/*
 * Declares three serializable shapes: a Schlage device record with identity, gateway, site and
 * connection fields, an APG-to-user-time-zone pairing, and a door check result holding a Schlage
 * flag and a serial number. None of them hold logic; callers fill and read the properties
 * directly.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.FeatureManagement;
using ProtectorNet.WebAPI.Common;
using System.Runtime.Serialization;

namespace ProtectorNet.WebAPI.Controllers.SchlageServerService
{
    /// <summary>
    /// Under DataContractSerializer rules, only members marked DataMember are serialized.
    /// </summary>
    [DataContract]
    public class SchlageDevicesResponse
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string DeviceReference { get; set; }

        [DataMember]
        public string DeviceType { get; set; }

        [DataMember]
        public string SerialNumberShort { get; set; }

        [DataMember]
        public string SerialNumberLong { get; set; }

        [DataMember]
        public string SiteReference { get; set; }

        [DataMember]
        public string GatewaySerialNumber { get; set; }

        [DataMember]
        public string GatewayName { get; set; }

        /// <summary>
        /// Timestamp is a string, so the serializer passes it through without any date parsing or
        /// format checks.
        /// </summary>
        [DataMember]
        public string Timestamp { get; set; }

        [DataMember]
        public string LinkId { get; set; }

        [DataMember]
        public string APGIds { get; set; }

        /// <summary>
        /// With no Name given, DataMember uses the property name as written, so this lowercase type
        /// is serialized as its own member, separate from DeviceType.
        /// </summary>
        [DataMember]
        public string type { get; set; }

        [DataMember]
        public bool Connected { get; set; }

        [DataMember]
        public string SiteName { get; set; }

        [DataMember]
        public int DoorTimeZoneId { get; set; }

        [DataMember]
        public int PartitionId { get; set; }
    }

    /// <summary>
    /// Each instance ties one APG id to one user time zone id.
    /// </summary>
    [DataContract]
    public class APGAssigment
    {
        [DataMember]
        public int APGId { get; set; }

        [DataMember]
        public int UserTimeZoneId { get; set; }
    }

    [DataContract]
    public class SchlageDoorCheck
    {
        /// <summary>
        /// The serial number is carried alongside this flag, whatever the flag's value.
        /// </summary>
        [DataMember]
        public bool IsSchlage { get; set; }

        [DataMember]
        public string SerialNumber { get; set; }
    }
}
