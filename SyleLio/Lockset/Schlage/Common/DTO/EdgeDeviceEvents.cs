/*
 * Shapes an edge-device audit payload: EdgeDeviceAudit wraps one device record under "edgeDevice",
 * and that record carries its link id and a list of audit entries. Each entry holds an event and a
 * time, both as strings.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ProtectorNet.Lockset.Schlage.Common.DTO
{
    [DataContract]
    public class EdgeDeviceAudit
    {
        [DataMember(Name = "edgeDevice")]
        public _edgeDevice EdgeDevice { get; set; }
    }

    [DataContract]
    public class _edgeDevice
    {
        [DataMember(Name = "linkId")]
        public string LinkId { get; set; }

        [DataMember(Name = "audits")]
        public List<Audit> Audits { get; set; }
    }

    public class Audit
    {
        [DataMember(Name = "event")]
        public string Event { get; set; }

        [DataMember(Name = "time")]
        public string Time { get; set; }
    }
}
