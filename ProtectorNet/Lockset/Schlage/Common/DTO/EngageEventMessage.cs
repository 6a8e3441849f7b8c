/*
 * Carries an event id and an EngageEvent, serialized under the keys eventId and event.
 */
using System.Runtime.Serialization;

using ProtectorNet.Lockset.Schlage.Common;

namespace ProtectorNet.Lockset.Schlage.Common.DTO
{
    [DataContract]
    public class EngageEventMessage
    {
        [DataMember(Name = "eventId")]
        public int EventId { get; set; }
        [DataMember(Name = "event")]
        public EngageEvent Event { get; set; }
    }
}
