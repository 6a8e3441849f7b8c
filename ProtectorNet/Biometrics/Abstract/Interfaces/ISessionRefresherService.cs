/*
 * Renews a tenant's session on a biometric integrator's server when it is missing or has run out.
 */
using System;
using System.Threading.Tasks;

namespace ProtectorNet.Biometrics.Abstract.Interfaces
{
    public interface ISessionRefresherService
    {
        Task RefreshSessionAsync(Guid tenantId, IBiometricIntegrator integrator);
    }
}
