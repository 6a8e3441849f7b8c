/*
 * Checks whether a tenant's device-provider session is still usable. When the session is missing
 * or expired, it drops the stale copy and asks the provider's refresher for a new one.
 * RefreshSessionAsync picks the provider from the integrator type and resolves that provider's
 * refresher and session store from the service provider on every call. It hands both to the
 * generic RefreshCore, which runs the check, remove and refresh steps in that order. Only
 * Suprema is handled, and any other type is logged as a warning and rejected with
 * NotSupportedException. Failures in the Suprema branch are logged with the tenant and integrator
 * type, then rethrown unchanged.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ProtectorNet.Biometrics.Abstract;
using ProtectorNet.Biometrics.Abstract.Models;
using ProtectorNet.Biometrics.Suprema.Models;
using ProtectorNet.CommonActors;
using ProtectorNet.Biometrics.Abstract.Interfaces;

namespace ProtectorNet.Biometrics.Services
{
    /// <summary>
    /// Service responsible for refreshing integration sessions for biometric
    /// device providers.
    /// </summary>
    public class SessionRefreshService : ISessionRefresherService
    {
        // --- Members (underscore + lower camelCase) ---
        private readonly IServiceProvider _serviceProvider;
        private readonly ILogger<SessionRefreshService> _logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="SessionRefreshService"/> class.
        /// </summary>
        /// <param name="serviceProvider">The application's service provider.</param>
        /// <param name="logger">The logger used for diagnostic output.</param>
        public SessionRefreshService(IServiceProvider serviceProvider,
            ILogger<SessionRefreshService> logger)
        {
            // explicit assignment per project rules
            _serviceProvider = serviceProvider;
            _logger = logger;
        }

        /// <summary>
        /// Refreshes the session for the specified tenant and integrator if it has expired,
        /// delegating the actual refresh logic to the appropriate provider-specific service.
        /// </summary>
        /// <param name="tenantId">The identifier of the tenant whose session should be refreshed.</param>
        /// <param name="integrator">The biometric integrator instance associated with the tenant.</param>
        /// <returns>
        /// A task that represents the asynchronous operation.
        /// </returns>
        public async Task RefreshSessionAsync(Guid tenantId, IBiometricIntegrator integrator)
        {
            // Determine provider and delegate
            switch (integrator.IntegratorType)
            {
                // Each provider needs its own case because its session type, here
                // SupremaSessionInfo, fixes which generic refresher and store are resolved.
                case BiometricIntegratorType.Suprema:
                    try
                    {
                        // resolve provider-specific services
                        ISessionRefresher<SupremaSessionInfo> refresher = _serviceProvider.GetRequiredService<ISessionRefresher<SupremaSessionInfo>>();
                        // GetRequiredService throws when the Suprema refresher or store is not
                        // registered, and that failure is caught below, logged and rethrown like a
                        // refresh failure.
                        ISessionStore<SupremaSessionInfo> store = _serviceProvider.GetRequiredService<ISessionStore<SupremaSessionInfo>>();

                        await RefreshCore(tenantId, integrator, refresher, store);
                    }
                    catch (Exception exception)
                    {
                        _logger.LogError(exception, $"{nameof(SessionRefreshService)} - An error occurred while refreshing the session for tenant {tenantId} and integrator {integrator.IntegratorType}.");
                        // A bare throw keeps the original stack trace, so callers see whether
                        // resolving, reading the store or refreshing failed.
                        throw;
                    }
                    break;

                // This branch sits outside the try, so an unsupported type is logged only as a
                // warning and not also as an error.
                default:
                    // unsupported provider
                    _logger.LogWarning($"{nameof(SessionRefreshService)}-Integrator type {integrator.IntegratorType} is not supported for session refresh.");
                    // The message names the integrator's runtime class, while the warning above
                    // names its IntegratorType value.
                    throw new NotSupportedException($"Integrator type {integrator.GetType().Name} not supported.");
            }
        }

        /// <summary>
        /// Performs the generic refresh workflow for the supplied tenant and integrator,
        /// leveraging the provided refresher and store appropriate for the provider.
        /// </summary>
        /// <typeparam name="TSession">The concrete type of session used by the provider.</typeparam>
        /// <param name="tenantId">The identifier of the tenant whose session should be refreshed.</param>
        /// <param name="integrator">The biometric integrator instance associated with the tenant.</param>
        /// <param name="refresher">The service responsible for recreating the session for the provider.</param>
        /// <param name="sessionStore">The store responsible for retrieving cached sessions for the provider.</param>
        /// <returns>
        /// A task that represents the asynchronous refresh operation.
        /// </returns>
        private async Task RefreshCore<TSession>(
            Guid tenantId,
            IBiometricIntegrator integrator,
            ISessionRefresher<TSession> refresher,
            ISessionStore<TSession> sessionStore)
            where TSession : SessionInfo, new()
        {
            //Validate if session exists
            TSession session = await sessionStore.GetSessionAsync(tenantId, integrator.Id);
            // A refresh happens only when the store has no session or the stored one reports
            // IsExpired. A live session is left untouched, and the refresher is never called for
            // it.
            if (session == null ||  session.IsExpired)
            {
                // Removal is skipped when nothing was stored, so RemoveSessionAsync only ever
                // receives an existing expired session, keyed by tenant and integrator Id, before
                // the refresher is asked for the replacement.
                if(session != null)
                    await sessionStore.RemoveSessionAsync(tenantId, integrator.Id, session);

                //Refresh session
                session = await refresher.RefreshSessionAsync(tenantId, integrator);   
            }
        }
    }
}
