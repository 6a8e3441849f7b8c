/*
 * Holds the device profile: a base type string plus a list of key/value extension pairs read from
 * the ext array.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ProtectorNet.Lockset.Schlage.Common.DTO.GatewayResponses
{
    [DataContract]
    public class DeviceProfileBody
    {
        [DataMember(Name = "baseType")]
        public string BaseType { get; set; }

        [DataMember(Name = "ext")]
        public List<ExtensionsBody> Extensions { get; set; }
    }

    [DataContract]
    public class ExtensionsBody
    {
        /// <summary>
        /// These are public fields, not properties; DataMember maps fields the same way, so both
        /// still take part in serialization.
        /// </summary>
        [DataMember(Name = "key")]
        public string Key;

        [DataMember(Name = "value")]
        public string Value;
    }
}
