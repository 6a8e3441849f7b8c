/*
 * The device server's answer to the next free user id, shaped as {"User":{"user_id":...}}.
 */
using System.Runtime.Serialization;

namespace ProtectorNet.Biometrics.Suprema.DTOs
{
    [DataContract]
    public class NextUserIdResponse
    {
        [DataMember(Name = "User")]
        public NextUserId User { get; set; }
    }

    [DataContract]
    public class NextUserId
    {
        [DataMember(Name = "user_id")]
        public string UserId { get; set; }
    }
}
