/*
 * One biometric reader served by a biometric integrator.
 */
namespace ProtectorNet.Biometrics.Abstract
{
    public interface IBiometricDevice
    {
    }
}
