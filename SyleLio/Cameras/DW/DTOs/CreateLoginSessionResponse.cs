/*
 * Answer of POST /rest/v1/login/sessions: the bearer token later requests carry.
 */
using System.Runtime.Serialization;

namespace ProtectorNet.Cameras.DW.DTOs
{
    [DataContract]
    public class CreateLoginSessionResponse
    {
        [DataMember(Name = "token")] public string Token { get; set; }
    }
}
