/*
 * Holds one event as four strings: type, source, device id and body. The body stays raw text, so
 * any structure inside it is left for the caller to parse.
 */
using System.Runtime.Serialization;

namespace ProtectorNet.Lockset.Schlage.Common.DTO
{
    [DataContract]
    public class EngageEvent
    {
        [DataMember(Name = "eventType")]
        public string EventType { get; set; }

        [DataMember(Name = "source")]
        public string Source { get; set; }

        [DataMember(Name = "deviceId")]
        public string DeviceId { get; set; }

        [DataMember(Name = "eventBody")]
        public string EventBody { get; set; }        
    }
}
