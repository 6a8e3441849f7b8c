/*
 * Hands out the user-action handler for a biometric provider through an explicit IBiometricFactory
 * implementation. CreateUserAction can be reached only through that interface, so code holding a
 * BiometricUserFactory reference must cast it first. Suprema resolves SupremaUserAction from
 * the container, and any other type throws NotSupportedException from the switch's discard arm.
 */
using ProtectorNet.Biometrics.Suprema;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Biometrics.Abstract.Interfaces;
using ProtectorNet.Biometrics.Abstract.Factories;
using ProtectorNet.CommonActors;

namespace ProtectorNet.Biometrics.Factories;

/// <summary>
/// Factory responsible for creating biometric user action handlers.
/// </summary>
public class BiometricUserFactory: IBiometricFactory
{
    // --- Members (underscore + lower camelCase) ---
    private readonly IServiceProvider _serviceProvider;

    /// <summary>
    /// Initializes a new instance of the <see cref="BiometricUserFactory"/> class.
    /// </summary>
    /// <param name="serviceProvider">The application's DI service provider.</param>
    public BiometricUserFactory(IServiceProvider serviceProvider)
    {
        // Every handler this factory creates is resolved from the provider stored here, which is
        // the one the factory itself was resolved from.
        _serviceProvider = serviceProvider;
    }

    /// <summary>
    /// Creates a user action handler instance for the specified biometric integrator.
    /// </summary>
    /// <param name="integrationType">The type of biometric integrator requested.</param>
    /// <returns>An instance implementing <see cref="IBiometricUserAction"/> for the requested integrator.</returns>
    /// <exception cref="NotSupportedException">
    /// Thrown when the specified <paramref name="integrationType"/> is not supported by the factory.
    /// </exception>
    IBiometricUserAction IBiometricFactory.CreateUserAction(BiometricIntegratorType integrationType) =>
        integrationType switch
        {
            BiometricIntegratorType.Suprema => _serviceProvider.GetRequiredService<SupremaUserAction>(),
            _ => throw new NotSupportedException($"Biometric integrator type {integrationType} is not supported.")
        };
}
