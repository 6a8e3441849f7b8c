/*
 * Body of POST /rest/v1/login/sessions on a DW Spectrum server: the user's name and password, and
 * whether the server should also set a session cookie.
 */
using System.Runtime.Serialization;

namespace ProtectorNet.Cameras.DW.DTOs
{
    [DataContract]
    public class CreateLoginSessionRequest
    {
        [DataMember(Name = "username")] public string Username { get; set; }

        [DataMember(Name = "password")] public string Password { get; set; }

        [DataMember(Name = "setCookie")] public bool SetCookie { get; set; }
    }
}
