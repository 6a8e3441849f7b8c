/*
 * Brings a biometric integrator's readers in step with the ones its server reports.
 */
using System;
using System.Threading.Tasks;
using ProtectorNet.Biometrics.Abstract.Models;

namespace ProtectorNet.Biometrics.Abstract.Interfaces
{
    public interface IBiometricSynchronizer
    {
        Task<SyncronizerResult> SynchronizeDevicesAsync(Guid tenantId, IBiometricIntegrator integrator, int maxAttemptsOnFalied = 3, int delayBetweenFailed = 1000);
    }
}
