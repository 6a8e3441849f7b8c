/*
 * Hands out the user-action handler of a biometric integrator type.
 */
using ProtectorNet.Biometrics.Abstract.Interfaces;
using ProtectorNet.CommonActors;

namespace ProtectorNet.Biometrics.Abstract.Factories
{
    public interface IBiometricFactory
    {
        IBiometricUserAction CreateUserAction(BiometricIntegratorType integrationType);
    }
}
