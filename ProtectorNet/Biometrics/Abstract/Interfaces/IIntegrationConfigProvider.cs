/*
 * The biometric integrators of every tenant: sessions opened for them at start, and the whole set
 * by tenant.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ProtectorNet.Biometrics.Abstract.Interfaces
{
    public interface IIntegrationConfigProvider
    {
        Task Start();
        Task<Dictionary<Guid, List<IBiometricIntegrator>>> GetAllTenantConfigs();
    }
}
