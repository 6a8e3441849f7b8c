/*
 * A biometric server the host integrates with, as the biometric side sees it: its id, the address
 * of its web API and the devices it serves.
 */
using System.Collections.Generic;

namespace ProtectorNet.Biometrics.Abstract
{
    public interface IBiometricIntegrator
    {
        int Id { get; }
        string Address { get; }
        IEnumerable<IBiometricDevice> AssociatedDevices { get; }
    }
}
