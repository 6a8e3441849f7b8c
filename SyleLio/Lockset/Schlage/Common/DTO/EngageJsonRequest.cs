/*
 * Describes a request envelope: a numeric requestId plus a request with a method, a path and a
 * message body. The body is a string, so any nested payload must already be serialized text before
 * it is set here.
 */
using System.Runtime.Serialization;

namespace ProtectorNet.Lockset.Schlage.Common.DTO
{
    [DataContract]
    public class EngageJsonRequest
    {
        [DataMember(Name = "requestId")]
        public int RequestId { get; set; }

        [DataMember(Name = "request")]
        public JSON_METHOD Request { get; set; }

        [DataContract]
        public class JSON_METHOD
        {
            [DataMember(Name = "method")]
            public string Method { get; set; }

            [DataMember(Name = "path")]
            public string Path { get; set; }

            [DataMember(Name = "messageBody")]
            public string MessageBody { get; set; }
        }
    }
}
