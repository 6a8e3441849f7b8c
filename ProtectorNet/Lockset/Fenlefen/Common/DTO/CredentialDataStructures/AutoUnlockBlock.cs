/*
 * Describes one automatic unlock entry: an action, a start hour and minute, and the days it
 * applies to. Hour and minute are plain ints with no range check, and a missing key reads as 0.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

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

        public AutoUnlockBlock()
        {
        }
    }
}
