/*
 * Returns a usable session for a tenant and integrator, logging in again when none is cached or
 * the cached one has expired, and keeps the event WebSocket tied to the newest session id. Both
 * public entry points go through RefreshSession, which asks the authenticator for a session id and
 * wraps it in a new TSession. After a successful login the old socket is dropped, the session is
 * stored, and a new socket is opened with the fresh token. Incoming socket messages reach the
 * event processor through one handler attached in the constructor.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using ProtectorNet.Biometrics.Abstract;
using ProtectorNet.Biometrics.Abstract.Interfaces;
using ProtectorNet.Biometrics.Abstract.Models;
using ProtectorNet.Biometrics.Suprema.Server;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace ProtectorNet.Biometrics.Suprema.Modules
{
    public class SupremaSessionRefresher<TSession> : ISessionRefresher<TSession>
    where TSession : SessionInfo
    {
        private readonly ISessionStore<TSession> _sessionStore;
        /// <summary>
        /// This is always the SupremaSessionInfo authenticator, whatever TSession is, and it
        /// returns only the session id string.
        /// </summary>
        private readonly IAuthenticator<Models.SupremaSessionInfo> _authenticator;

        private readonly SupremaWebSocketClient _webSocketClient;
        private readonly SupremaEventProcessor _eventProcessor;
        /// <summary>
        /// Set once the handler is attached to this application's socket client. The refresher and the
        /// client are both singletons, so each application's client gets one handler and no message is
        /// processed twice; a second application in the same process (a test host) gets its own.
        /// </summary>
        private bool _subscribed = false;
        private readonly ILogger<SupremaSessionRefresher<TSession>> _logger;
        public SupremaSessionRefresher(ISessionStore<TSession> sessionStore, IAuthenticator<Models.SupremaSessionInfo> authenticator,
            SupremaWebSocketClient webSocketClient,  SupremaEventProcessor eventProcessor, ILogger<SupremaSessionRefresher<TSession>> logger)
        {
            _authenticator = authenticator;
            _sessionStore = sessionStore;
            _webSocketClient = webSocketClient;
            _eventProcessor = eventProcessor;
            _logger = logger;
            if (!_subscribed)
            {
                // An async lambda on an Action event runs as async void. The socket's receive loop
                // therefore does not wait for HandleMessage, and exceptions from HandleMessage are
                // not caught by the loop.
                _webSocketClient.OnMessageReceived += async (tenantId, integratorId, message) =>
                {
                    _logger.LogInformation("WebSocket message received for Tenant {TenantId}, Integrator {IntegratorId}", tenantId, integratorId);
                    await _eventProcessor.HandleMessage(tenantId, integratorId, message);
                };
                _subscribed = true;
            }
        }
        public bool CanHandle(IBiometricIntegrator integrator)
        {
            // True only for integrators of the Suprema type.
            return integrator.IntegratorType == CommonActors.BiometricIntegratorType.Suprema;
        }

        public async Task<TSession> GetOrRefreshSession(Guid tenantId, IBiometricIntegrator integrator)
        {
            _logger.LogDebug("Checking session for Tenant {TenantId}, Integrator {IntegratorId}", tenantId, integrator.Id);

            var session = await _sessionStore.GetSessionAsync(tenantId, integrator.Id);

            if (session == null)
            {
                _logger.LogWarning("No session found for Tenant {TenantId}, Integrator {IntegratorId}. Attempting to authenticate.", tenantId, integrator.Id);
                
            }
            else if (session is Models.SupremaSessionInfo supremaSession && supremaSession.IsExpired)
            {
                _logger.LogInformation("Session expired for Tenant {TenantId}, Integrator {IntegratorId}. Refreshing...", tenantId, integrator.Id);
            }

            // Decides on a login using the same two conditions logged above. A cached session of a
            // type other than SupremaSessionInfo is never treated as expired.
            if (session == null || (session is Models.SupremaSessionInfo supremaSession2 && supremaSession2.IsExpired))
            {
                var refreshed = await RefreshSession(integrator);
                if (refreshed != null)
                {
                    _logger.LogInformation("Successfully refreshed session for Tenant {TenantId}, Integrator {IntegratorId}", tenantId, integrator.Id);
                    // Disconnect must come before ConnectAsync, because ConnectAsync returns
                    // without connecting while an entry for the pair still exists.
                    _webSocketClient.Disconnect(tenantId, integrator.Id);
                    await _sessionStore.SetSessionAsync(tenantId, integrator.Id, refreshed);
                    await _webSocketClient.ConnectAsync(integrator.Address, refreshed.ApiToken, tenantId, integrator.Id);
                    _logger.LogInformation("WebSocket reconnected for Tenant {TenantId}, Integrator {IntegratorId}", tenantId, integrator.Id);

                    return refreshed;
                }

                // When the login fails, the cached session and socket are left as they were and
                // null is returned.
                _logger.LogError("Failed to refresh session for Tenant {TenantId}, Integrator {IntegratorId}", tenantId, integrator.Id);
                return null;
            }

            return session;
        }

        /// <summary>
        /// Forces a new login even when the cached session is still valid. The existing socket and
        /// session are dropped first, the result of RefreshSession is stored even when it is null,
        /// and a socket is opened only for a non-null result.
        /// </summary>
        public async Task<TSession> RefreshSessionAsync(Guid tenantId, IBiometricIntegrator integrator)
        {            
            var session = await _sessionStore.GetSessionAsync(tenantId, integrator.Id);
            if (session != null)
            {
                _webSocketClient.Disconnect(tenantId, integrator.Id);
                await _sessionStore.RemoveSessionAsync(tenantId, integrator.Id, session);
            }

            TSession refreshed = await RefreshSession(integrator);
            await _sessionStore.SetSessionAsync(tenantId, integrator.Id, refreshed);
            if (refreshed != null)
            {
                await _webSocketClient.ConnectAsync(integrator.Address, refreshed.ApiToken, tenantId, integrator.Id);
            }
            return refreshed;
        }

        private async Task<TSession> RefreshSession(IBiometricIntegrator integrator)
        {
            try
            {
                var loginResult = await _authenticator.Authenticate(integrator);
                if (loginResult == null)
                    return null;
                // TSession is created by reflection, so it needs a public parameterless
                // constructor. For SupremaSessionInfo that constructor sets CreatedAt, so the
                // expiry counts from this login. A missing constructor throws, and the catch below
                // turns that into null.
                var session = (TSession)Activator.CreateInstance(typeof(TSession));
                session.ApiToken = loginResult;
                return session;
            }
            catch (Exception ex)
            {
                // Any exception from the authenticator ends here as null, including a
                // FormatException from a malformed stored password.
                _logger.LogError(ex, "Authentication failed for Integrator {IntegratorId}", integrator.Id);
                return null;
            }

        }
    }
}
