/*
 * A biometric server's reader configuration: one reader's settings read, written and initialised,
 * a reader reconnected or reset to its factory settings, the readers' status, and the job that
 * configures all readers of an integrator (started, checked, stopped).
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ProtectorNet.Biometrics.Abstract.Models;

namespace ProtectorNet.Biometrics.Abstract.Interfaces
{
    public interface IBiometricDeviceConfigurator
    {
        Task<BiometricDeviceConfig> GetConfigurationAsync(Guid tenantId, int id);
        Task<bool> UpdateConfigurationAsync(Guid tenantId, int id, BiometricDeviceConfig config);
        Task<bool> InitializeConfigurationAsync(Guid tenantId, int id, BiometricDeviceConfig config);
        Task ReConnectDeviceAsync(Guid tenantId, string deviceId, IBiometricIntegrator integrator);
        Task<bool> FactoryReset(Guid tenantId, string deviceId, IBiometricIntegrator integrator);
        Task<List<DeviceStatusResponse>> GetAllDeviceStatusAsync(Guid tenantId, IBiometricIntegrator integrator);
        Task<JobState> StartConfigureAllAsync(Guid tenantId, IEnumerable<IBiometricDevice> devices, IBiometricIntegrator integrator);
        Task<JobState> ChechkConfigureAllAsync(Guid tenantId, IBiometricIntegrator integrator);
        Task<JobState> StopConfigureAllAsync(Guid tenantId, IBiometricIntegrator integrator);
    }
}
