/*
 * Hands out the device configurator of a biometric integrator type.
 */
using ProtectorNet.CommonActors;

namespace ProtectorNet.Biometrics.Abstract.Interfaces
{
    public interface IBiometricDeviceConfigFactory
    {
        IBiometricDeviceConfigurator CreateDeviceConfigurator(BiometricIntegratorType integrationType);
    }
}
