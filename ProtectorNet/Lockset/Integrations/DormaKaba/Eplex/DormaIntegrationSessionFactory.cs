/*
 * Reports whether a lock is reachable by posting a status command for its external id through the
 * session for its configuration. The answer depends only on whether the post completes without
 * throwing.
 */
using ProtectorNet.Lockset.Abstract;
using ProtectorNet.Lockset.Integrations.DormaKaba.Eplex.Htpp;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ProtectorNet.Lockset.Integrations.DormaKaba.Eplex
{
    public sealed class DormaIntegrationSessionFactory : IIntegrationSessionFactory
    {
        private readonly DormaSessionManager _sessionManager;

        public DormaIntegrationSessionFactory(DormaSessionManager sessionManager)
        {
            _sessionManager = sessionManager;
        }

        public async Task<bool> IsLockOnlineAsync(
            IntegrationKey integrationKey,
            int integrationConfigId,
            string configJson,
            string locksetExternalId,
            CancellationToken ct)
        {
            try
            {
                // The session is looked up by the configuration id and built from the JSON when
                // none exists.
                var session = _sessionManager.GetOrCreate(
                    integrationConfigId,
                    configJson);

                var dto = await session.PostAsync<Dtos.CommandResultDTO>(
                    $"api/v1/Locks/{locksetExternalId}/Status",
                    new Dtos.CommandOnlyRequest(),
                    ct);

                return true;
            }
            catch (Exception)
            {
                // Every exception ends here, including cancellation through ct, so callers get
                // false instead of an exception.
                return false;
            }
        }
    }
}
