/*
 * Answer of POST /rest/v1/login/tickets on a DW Spectrum server: a one-use ticket a browser's stream request carries
 * instead of the bearer token, and how many seconds it stays valid.
 */
using System.Runtime.Serialization;

namespace ProtectorNet.Cameras.DW.DTOs
{
    [DataContract]
    public class CreateTicketResponse
    {
        [DataMember(Name = "token")] public string Token { get; set; }

        [DataMember(Name = "expiresInS")] public int ExpiresInS { get; set; }
    }
}
