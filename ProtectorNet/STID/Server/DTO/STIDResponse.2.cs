/*
 * Pairs a numeric status code with an optional message array bound to the lowercase
 * "responseMessage" key.
 */
using System.Runtime.Serialization;

namespace ProtectorNet.STID.Server.DTO
{
    [DataContract]
    public class STIDResponse
    {
        [DataMember(Name = "StatusCode")]
        public long StatusCode { get; set; }
        [DataMember(Name = "responseMessage")]
        public STIDResponseMessage[]? ResponseMessage { get; set; }
    }
}
