/*
 * Creates or updates the core panel record for a gateway snapshot and returns its core id. It
 * looks up any core panel id already linked to the gateway's external id for this tenant and
 * integration. It maps the snapshot to a name and online state, then upserts the panel with that
 * id, which is null when no link exists. Last, it stores the link.
 */
using ProtectorNet.Lockset.Abstract.Repositories;
using ProtectorNet.Lockset.IntegrationEngine.Abstractions.Models.Types;
using ProtectorNet.Lockset.IntegrationEngine.Abstractions.Repositories;
using ProtectorNet.Lockset.IntegrationEngine.Abstractions.Mapping;

namespace ProtectorNet.Lockset.IntegrationEngine.CoreSync;

public sealed class CorePanelSyncService
{
    private readonly ICorePanelRepository _panels;
    private readonly IIntegrationEntityLinkRepository _links;
    private readonly ILocksetCoreMapper _mapper;

    public CorePanelSyncService(
        ICorePanelRepository panels,
        IIntegrationEntityLinkRepository links,
        ILocksetCoreMapper mapper)
    {
        _panels = panels;
        _links = links;
        _mapper = mapper;
    }

    public async Task<int> UpsertFromGatewayAsync(Guid tenantId,
        Abstract.IntegrationKey key, GatewaySnapshot snap, CancellationToken ct)
    {
        int? existing = await _links.FindCorePanelIdAsync(
            tenantId, key, snap.GatewayExternalId, ct).ConfigureAwait(false);

        var mapped = _mapper.MapPanel(snap);

        int coreId = await _panels.UpsertAsync(
            tenantId, existing, mapped.Name, mapped.Online, ct).ConfigureAwait(false);

        // Must follow the panel upsert, since on first sync the core id exists only once that call
        // returns.
        await _links.UpsertPanelLinkAsync(
            tenantId, key, snap.GatewayExternalId, coreId, ct).ConfigureAwait(false);

        return coreId;
    }
}
