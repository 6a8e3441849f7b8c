/*
 * Keeps the biometric server sessions of each tenant and integrator between calls.
 */
using System;
using System.Threading.Tasks;
using ProtectorNet.Biometrics.Abstract.Models;

namespace ProtectorNet.Biometrics.Abstract.Interfaces
{
    /// <summary>
    /// Each session is found by tenant id plus integrator id, and TSession must derive from
    /// SessionInfo. GetOrRefreshSession is the only synchronous member, and it takes a delegate
    /// that returns a TSession. Every other member returns a task.
    /// </summary>
    public interface ISessionStore<TSession> where TSession : SessionInfo
    {
        Task<TSession> GetSessionAsync(Guid tenantId, int integratorId);
        Task SetSessionAsync(Guid tenantId, int integratorId, TSession session);
        Task SaveSessionAsync(Guid tenantId, int integratorId, TSession session);
        Task RemoveSessionAsync(Guid tenantId, int integratorId, TSession session);
        TSession GetOrRefreshSession(Guid tenantId, int integratorId, Func<TSession> refreshFunction);
    }
}
