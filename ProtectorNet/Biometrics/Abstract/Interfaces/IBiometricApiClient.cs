/*
 * Calls a biometric server's web API for a tenant and integrator and reads the reply as T.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace ProtectorNet.Biometrics.Abstract.Interfaces
{
    public interface IBiometricApiClient
    {
        Task<T> ApiCall<T>(string url, HttpMethod method, Guid tenantId, IBiometricIntegrator integrator, object? body = null);
    }
}
