/*
 * A biometric server the host integrates with, as the biometric side sees it: its id, name and type,
 * the address of its web API, the sign-in it takes and the devices it serves.
 */
using System.Collections.Generic;
using ProtectorNet.CommonActors;

namespace ProtectorNet.Biometrics.Abstract
{
    public interface IBiometricIntegrator
    {
        int Id { get; }
        string Name { get; }
        BiometricIntegratorType IntegratorType { get; }
        string Address { get; }
        string Username { get; }
        string Password { get; }
        IEnumerable<IBiometricDevice> AssociatedDevices { get; }
    }
}
