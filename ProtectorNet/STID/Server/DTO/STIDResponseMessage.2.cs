/*
 * Describes one status entry, which may be tied to a virtual card id; every member is nullable,
 * and ItemNullValueHandling.Ignore makes Json.NET omit null members when serializing.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace ProtectorNet.STID.Server.DTO
{
    [DataContract]
	[JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
	public class STIDResponseMessage
    {
        [DataMember(Name = "VirtualCardId")]
        public long? VirtualCardId { get; set; }
        [DataMember(Name = "StatusCode")]
        public long? StatusCode { get; set; }
        [DataMember(Name = "ResponseMessage")]
        public string? ResponseMessage { get; set; }
        [DataMember(Name = "Message")]
        public string? Message { get; set; }
    }
}
