/*
 * Describes one schedule window for data-contract serialization: the days it applies to, a start
 * hour and minute, and a length, each keyed by the short JSON name in its DataMember.
 */
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace ProtectorNet.Lockset.Schlage.Common.DTO.CredentialDataStructures
{
    [DataContract]
    public class CredentialScheduleBlock
    {
        [DataMember(Name = "days")]
        public List<string> Days { get; set; }

        [DataMember(Name = "strtHr")]
        public int StartHour { get; set; }

        [DataMember(Name = "strtMn")]
        public int StartMin { get; set; }

        [DataMember(Name = "lngth")]
        public int Length { get; set; }
    }
}
