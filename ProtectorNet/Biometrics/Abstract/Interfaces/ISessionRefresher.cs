/*
 * Gives a live session on a biometric server, signing in again when the stored one is missing or
 * has run out.
 */
using System;
using System.Threading.Tasks;
using ProtectorNet.Biometrics.Abstract.Models;

namespace ProtectorNet.Biometrics.Abstract.Interfaces
{
    public interface ISessionRefresher<TSession> where TSession : SessionInfo
    {
        bool CanHandle(IBiometricIntegrator integrator);
        Task<TSession> GetOrRefreshSession(Guid tenantId, IBiometricIntegrator integrator);
        Task<TSession> RefreshSessionAsync(Guid tenantId, IBiometricIntegrator integrator);
    }
}
