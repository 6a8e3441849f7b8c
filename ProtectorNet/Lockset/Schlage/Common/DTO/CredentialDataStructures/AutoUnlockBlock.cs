/*
 * Carries one auto-unlock entry for data-contract serialization: an action string, a start hour
 * and minute, and a list of day strings, each written under the short JSON key given in its
 * DataMember.
 */
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace ProtectorNet.Lockset.Schlage.Common.DTO.CredentialDataStructures
{
    [DataContract]
    public class AutoUnlockBlock
    {
        [DataMember(Name = "action")]
        public string Action { get; set; }

        [DataMember(Name = "strtHr")]
        public int StartHour { get; set; }

        [DataMember(Name = "strtMn")]
        public int StartMin { get; set; }

        [DataMember(Name = "days")]
        public List<string> Days { get; set; }
    }
}
