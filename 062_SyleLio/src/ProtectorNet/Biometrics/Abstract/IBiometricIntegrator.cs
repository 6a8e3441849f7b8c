/*
 * A biometric server the host integrates with, as the biometric side sees it: the devices it
 * serves.
 */
using System.Collections.Generic;

namespace ProtectorNet.Biometrics.Abstract
{
    public interface IBiometricIntegrator
    {
        IEnumerable<IBiometricDevice> AssociatedDevices { get; }
    }
}
