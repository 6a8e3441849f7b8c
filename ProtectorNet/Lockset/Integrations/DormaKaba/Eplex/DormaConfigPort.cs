/*
 * Creates and deletes sites on the lock vendor's cloud service. Each call gets a session from
 * DormaSessionManager using the integration config id and its JSON, then calls the Sites endpoint
 * through that session. CreateSiteAsync returns the new site's id as text, and DeleteSiteAsync
 * expects that same text back.
 */
using Microsoft.Extensions.Logging;
using ProtectorNet.Lockset.Abstract.Configuration;
using ProtectorNet.Lockset.Integrations.DormaKaba.Eplex.Dtos;
using ProtectorNet.Lockset.Integrations.DormaKaba.Eplex.Http;
using System.Text.Json;

namespace ProtectorNet.Lockset.Integrations.DormaKaba.Eplex
{
    public sealed class DormaConfigPort : ILocksetConfigPort
    {
        private readonly DormaSessionManager _sessionManager;
        private readonly ILogger<DormaConfigPort> _logger;

        public DormaConfigPort(DormaSessionManager sessionManager, ILogger<DormaConfigPort> logger)
        {
            _sessionManager = sessionManager;
            _logger = logger;
        }

        public async Task<string> CreateSiteAsync(
            int customerId, int siteId, int partitionId,
            int integrationConfigId, string configJson,
            string externalSiteName, CancellationToken ct)
        {
            var session = _sessionManager.GetOrCreate(integrationConfigId, configJson);
            var site = await session.PostAsync<SiteDTO>("api/v1/Sites", new { }, ct);
            // The vendor's site id is returned as a string so callers can store it;
            // DeleteSiteAsync later requires it to parse as a GUID.
            return site.Id.ToString();
        }

        public async Task DeleteSiteAsync(
            string externalSiteId, int integrationConfigId, string configJson, CancellationToken ct)
        {
            // Any id that is not a GUID, including null or empty, is logged and ignored, so no
            // request is sent and no exception is thrown.
            if (!Guid.TryParse(externalSiteId, out _))
            {
                _logger.LogInformation("DeleteSiteAsync: Invalid externalSiteId={ExternalSiteId}, skipping.", externalSiteId);
                return;
            }

            var session = _sessionManager.GetOrCreate(integrationConfigId, configJson);
            await session.DeleteAsync($"api/v1/Sites/{externalSiteId}", ct);
        }
    }
}
