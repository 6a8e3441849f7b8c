/*
 * Signs in to a biometric integrator's server and gives the session id it issues (null when the
 * sign-in fails).
 */
using System.Threading.Tasks;
using ProtectorNet.Biometrics.Abstract.Models;

namespace ProtectorNet.Biometrics.Abstract.Interfaces
{
    public interface IAuthenticator<TSession> where TSession : SessionInfo
    {
        Task<string> Authenticate(IBiometricIntegrator integrator);
    }
}
