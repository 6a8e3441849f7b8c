/*
 * Creates or updates the core door record for a lockset snapshot and returns its core id. It looks
 * up any core door id already linked to the lockset's external id for this tenant and integration.
 * It maps the snapshot to a name and online state, then upserts the door with that id, which is
 * null when no link exists. Last, it stores the door link on the lockset's device row.
 */
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Lockset.Abstract;
using ProtectorNet.Lockset.Abstract.Repositories;
using ProtectorNet.Lockset.IntegrationEngine.Abstractions.Models.Types;
using ProtectorNet.Lockset.IntegrationEngine.Abstractions.Repositories;
using ProtectorNet.Lockset.IntegrationEngine.Abstractions.Mapping;
using ProtectorNet.MultiTenant.Database;

namespace ProtectorNet.Lockset.IntegrationEngine.CoreSync;

public sealed class CoreDoorSyncService
{
    private readonly ICoreDoorRepository _doors;
    private readonly IIntegrationEntityLinkRepository _links;
    private readonly ILocksetCoreMapper _mapper;
    private readonly ITenantDatabaseLocator _dbLocator;

    public CoreDoorSyncService(
        ICoreDoorRepository doors,
        IIntegrationEntityLinkRepository links,
        ILocksetCoreMapper mapper,
        ITenantDatabaseLocator dbLocator)
    {
        _doors = doors;
        _links = links;
        _mapper = mapper;
        _dbLocator = dbLocator;
    }

    public async Task<int> UpsertFromLocksetAsync(Guid tenantId, IntegrationKey key,
        LocksetSnapshot snap, CancellationToken ct)
    {
        int? existing = await _links.FindCoreDoorIdAsync(
            tenantId, key, snap.LocksetExternalId, ct).ConfigureAwait(false);

        var mapped = _mapper.MapDoor(snap);

        int coreId = await _doors.UpsertAsync(
            tenantId, existing, mapped.Name, mapped.Online, ct).ConfigureAwait(false);

        // Runs after the door upsert because it needs the core id that call returns, including a
        // newly created one. The door link upsert works in the caller's context, so it is opened
        // and saved here; an unknown lockset leaves the database untouched.
        await using var db = await _dbLocator.LocateDatabase(tenantId).ConfigureAwait(false);
        var device = await db!.LocksetIntegrationDevices
            .FirstOrDefaultAsync(d =>
                d.IntegrationConfig.IntegrationKey == key.Value &&
                d.ExternalEntityId == snap.LocksetExternalId.Value,
                ct).ConfigureAwait(false);
        if (device is not null)
        {
            await _links.UpsertDoorLinkAsync(db, device, coreId, ct).ConfigureAwait(false);
            await db.SaveChangesAsync(ct).ConfigureAwait(false);
        }

        return coreId;
    }
}
