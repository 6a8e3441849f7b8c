/*
 * Caches sessions in memory per tenant and integrator, keyed by a string built from both ids. The
 * async methods complete synchronously and only read, write or remove the entry. Expiry is checked
 * only by GetOrRefreshSession, which calls the given factory when the entry is missing or is an
 * expired SupremaSessionInfo, and stores whatever it returns. As a singleton, one instance holds
 * every tenant's sessions.
 */
using Microsoft.Extensions.Logging;
using ProtectorNet.Biometrics.Abstract.Interfaces;
using ProtectorNet.Biometrics.Abstract.Models;
using ProtectorNet.Biometrics.Suprema.Models;
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace ProtectorNet.Biometrics.Suprema.Modules
{
    public class SupremaSessionStore<TSession> : ISessionStore<TSession>
        where TSession : SessionInfo, new()
    {
        private readonly ILogger<SupremaSessionStore<TSession>> _logger;
        /// <summary>
        /// ConcurrentDictionary lets concurrent requests read and write entries without extra
        /// locking.
        /// </summary>
        private readonly ConcurrentDictionary<string, TSession> _sessions = new();

        public SupremaSessionStore(ILogger<SupremaSessionStore<TSession>> logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// For example, integrator 7 under tenant G gives "G:7". A Guid in its default format
        /// contains no colon, so two different pairs never share a key.
        /// </summary>
        private string GetKey(Guid tenantId, int integratorId)
        {
            return $"{tenantId}:{integratorId}";
        }

        public Task<TSession> GetSessionAsync(Guid tenantId, int integratorId)
        {
            var key = GetKey(tenantId, integratorId);
            // A missing key leaves session at its default, so the returned task yields null.
            _sessions.TryGetValue(key, out var session);
            _logger.LogInformation($"GetSessionAsync: Retrieved session for TenantId: {tenantId}, IntegratorId: {integratorId}");
            return Task.FromResult(session);
        }

        public Task SetSessionAsync(Guid tenantId, int integratorId, TSession session)
        {
            var key = GetKey(tenantId, integratorId);
            _sessions[key] = session;
            _logger.LogInformation($"SetSessionAsync: Session set for TenantId: {tenantId}, IntegratorId: {integratorId}");
            return Task.CompletedTask;
        }

        /// <summary>
        /// Behaves exactly like SetSessionAsync and overwrites the entry for the key.
        /// </summary>
        public Task SaveSessionAsync(Guid tenantId, int integratorId, TSession session)
        {
            var key = GetKey(tenantId, integratorId);
            _sessions[key] = session;
            _logger.LogInformation($"SaveSessionAsync: Session saved for TenantId: {tenantId}, IntegratorId: {integratorId}");
            return Task.CompletedTask;
        }

        /// <summary>
        /// The session argument is not compared, so whatever is stored under the key is removed.
        /// Removing an absent key does nothing.
        /// </summary>
        public Task RemoveSessionAsync(Guid tenantId, int integratorId, TSession session)
        {
            var key = GetKey(tenantId, integratorId);
            _sessions.TryRemove(key, out _);
            _logger.LogInformation($"RemoveSessionAsync: Session removed for TenantId: {tenantId}, IntegratorId: {integratorId}");
            return Task.CompletedTask;
        }

        /// <summary>
        /// Synchronous variant. The factory runs only when no entry exists or the entry is an
        /// expired SupremaSessionInfo, and its result, even null, replaces the entry.
        /// </summary>
        public TSession GetOrRefreshSession(Guid tenantId, int integratorId, Func<TSession> refreshFunction)
        {
            var key = GetKey(tenantId, integratorId);

            if (_sessions.TryGetValue(key, out var session))
            {
                if (session is SupremaSessionInfo s && s.IsExpired)
                {
                    session = refreshFunction.Invoke();
                    _sessions[key] = session;
                    _logger.LogInformation($"GetOrRefreshSession: Session for TenantId: {tenantId}, IntegratorId: {integratorId} was expired and refreshed.");
                }
                else
                {
                    _logger.LogInformation($"GetOrRefreshSession: Session retrieved for TenantId: {tenantId}, IntegratorId: {integratorId}");
                }
            }
            else
            {
                session = refreshFunction.Invoke();
                _sessions[key] = session;
                _logger.LogInformation($"GetOrRefreshSession: Session for TenantId: {tenantId}, IntegratorId: {integratorId} created and stored.");
            }

            return session;
        }
    }
}
