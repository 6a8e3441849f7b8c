/*
 * Resolves the device configuration handler for a provider type from the container, so
 * provider-specific configurators stay behind the IBiometricDeviceConfigurator interface.
 * Suprema returns SupremaDeviceConfigurator, and any other type throws NotSupportedException.
 */
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Biometrics.Abstract;
using ProtectorNet.Biometrics.Abstract.Interfaces;
using ProtectorNet.Biometrics.Suprema;
using ProtectorNet.CommonActors;

namespace ProtectorNet.Biometrics.Factories;

/// <summary>
/// Factory implementation responsible for creating provider-specific biometric 
/// device configuration handlers.
/// </summary>
public class DeviceConfiguratorFactory : IBiometricDeviceConfigFactory
{
    // --- Members (underscore + lower camelCase) ---
    private readonly IServiceProvider _serviceProvider;

    /// <summary>
    /// Initializes a new instance of the <see cref="DeviceConfiguratorFactory"/> class.
    /// </summary>
    /// <param name="serviceProvider">Application's DI service provider used to resolve concrete configurators.</param>
    public DeviceConfiguratorFactory(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
    }

    /// <summary>
    /// Creates the device configurator corresponding to the requested biometric integrator.
    /// </summary>
    /// <param name="integrationType">The biometric integrator type to resolve.</param>
    /// <returns>An instance implementing <see cref="IBiometricDeviceConfigurator"/> that handles device configuration for the specified integrator.</returns>
    /// <exception cref="NotSupportedException">
    /// Thrown when the specified <paramref name="integrationType"/> is not supported by the factory.
    /// </exception>
    public IBiometricDeviceConfigurator CreateDeviceConfigurator(BiometricIntegratorType integrationType)
    {
        // The catch rethrows with a bare throw, so both NotSupportedException and a resolution
        // failure from GetRequiredService reach the caller with their original stack trace.
        try
        {
            // The discard arm throws inside the switch expression, so an unknown type never
            // produces a null configurator.
            return integrationType switch
            {
                BiometricIntegratorType.Suprema => _serviceProvider.GetRequiredService<SupremaDeviceConfigurator>(),
                _ => throw new NotSupportedException($"Biometric integrator type {integrationType} is not supported.")
            };
        }
        catch (Exception)
        {
            throw;
        }
    }
}
