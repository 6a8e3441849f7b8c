/*
 * One biometric reader served by a biometric integrator: its id on the biometric server, its name,
 * and when it was last changed and last synchronized.
 */
using System;

namespace ProtectorNet.Biometrics.Abstract
{
    public interface IBiometricDevice
    {
        int DeviceId { get; set; }
        string Name { get; set; }
        DateTime? LastUpdated { get; set; }
        DateTime? LastSynced { get; set; }
        bool SyncFailed { get; set; }
        string LastSyncId { get; set; }
    }
}
