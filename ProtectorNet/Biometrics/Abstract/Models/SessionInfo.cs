/*
 * A biometric server session kept per tenant and integrator: the token its web API takes on each
 * call, and whether the session has run out (each server's session type says when).
 */
namespace ProtectorNet.Biometrics.Abstract.Models
{
    public abstract class SessionInfo
    {
        public string ApiToken { get; set; }
        public abstract bool IsExpired { get; }
    }
}
