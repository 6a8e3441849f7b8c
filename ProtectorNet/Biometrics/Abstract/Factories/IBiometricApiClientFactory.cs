/*
 * Hands out the web API client of a biometric integrator's server.
 */
using ProtectorNet.Biometrics.Abstract.Interfaces;

namespace ProtectorNet.Biometrics.Abstract.Factories
{
    public interface IBiometricApiClientFactory
    {
        IBiometricApiClient Create(IBiometricIntegrator integrator);
    }
}
