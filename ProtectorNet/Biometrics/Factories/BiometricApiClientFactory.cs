/*
 * Maps an integrator's provider type to the server API client for that provider. The client is
 * resolved from the dependency-injection container rather than constructed here, so its lifetime
 * and dependencies come from its registration. Only Suprema is mapped, and every other type
 * throws NotSupportedException. Supporting another provider therefore takes both a new case here
 * and a container registration for its client.
 */
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Biometrics.Abstract;
using ProtectorNet.Biometrics.Abstract.Factories;
using ProtectorNet.Biometrics.Abstract.Interfaces;
using ProtectorNet.Biometrics.Suprema.Server;
using ProtectorNet.CommonActors;

namespace ProtectorNet.Biometrics.Factories
{
    /// <summary>
    /// Creates provider-specific API client instances 
    /// </summary>
    public class BiometricApiClientFactory : IBiometricApiClientFactory
    {
        // --- Members (underscore + lower camelCase) ---
        private readonly IServiceProvider _serviceProvider;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="serviceProvider">Application's service provider (DI container)</param>
        public BiometricApiClientFactory(IServiceProvider serviceProvider)
        {
            // No business logic in constructor; explicit assignment per project rules
            _serviceProvider = serviceProvider;        
        }

        /// <summary>
        /// Creates a provider-specific server API client instance based on the specified biometric integrator type.
        /// </summary>
        /// <param name="integrator">The biometric integrator configuration used to determine which API client to create.</param>
        /// <returns>
        /// An <see cref="IBiometricApiClient"/> instance corresponding to the specified integrator type.
        /// </returns>
        /// <exception cref="NotSupportedException">
        /// Thrown when the specified <see cref="BiometricIntegratorType"/> is not supported by the factory.
        /// </exception>
        public IBiometricApiClient Create(IBiometricIntegrator integrator)
        {
            // Map integratorType -> server client instance
            switch (integrator.IntegratorType)
            {
                // SupremaApiClient must be registered under its own concrete type, because
                // GetRequiredService throws when it is absent instead of returning null.
                case BiometricIntegratorType.Suprema:
                    // Use the DI container to get the registered SupremaApiClient
                    return _serviceProvider.GetRequiredService<SupremaApiClient>();
                // Unknown types fail here rather than yielding null, so callers never have to
                // check for a missing client.
                default:
                    //If other integrator are included, they must be managed here
                    throw new NotSupportedException($"Unsupported integrator type: {integrator.IntegratorType}");
            }
        }
    }
}
