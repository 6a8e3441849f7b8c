/*
 * Carries the username and password sent to log in, and the status and token that come back.
 */
namespace ProtectorNet.Cameras.Valerus.DTOs
{
    public class ValerusLoginRequest
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }

    public class ValerusLoginResponse
    {
        public string Status { get; set; }
        public string Token { get; set; }
    }
}
