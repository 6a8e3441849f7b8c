/*
 * Stores and finds devices reported by integrations, each identified by its settings row, entity
 * type and the outside service's entity id. A row with DeletedOn set counts as removed, and every
 * lookup skips it except MarkAsMissingAsync. Most methods open and dispose their own tenant
 * context. UpsertAsync instead adds or changes tracked entities in a context the caller passes and
 * does not save, so the caller must call SaveChangesAsync on that context, and several devices can
 * be written in one save.
 */
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Db;
using ProtectorNet.Lockset.Abstract.Repositories;
using ProtectorNet.MultiTenant.Database;

namespace ProtectorNet.Lockset.IntegrationEngine.Abstractions.Repositories;

public class IntegrationDeviceRepository : IIntegrationDeviceRepository
{
    private readonly ITenantDatabaseLocator _dbLocator;

    public IntegrationDeviceRepository(ITenantDatabaseLocator dbLocator)
        => _dbLocator = dbLocator;

    public async Task<LocksetIntegrationDevice?> GetByExternalKeyAsync(Guid tenantId,
        int integrationConfigId, string entityType, string externalEntityId, CancellationToken ct = default)
    {
        // The settings row is included so callers can read it from the device without a second
        // query, and the result is null when no live device matches.
        await using var db = await _dbLocator.LocateDatabase(tenantId);
        return await db.LocksetIntegrationDevices
            .Include(d => d.IntegrationConfig)
            .FirstOrDefaultAsync(e =>
                e.DeletedOn == null &&
                e.IntegrationConfigId == integrationConfigId &&
                e.EntityType == entityType &&
                e.ExternalEntityId == externalEntityId, ct);
    }

    public async Task<List<LocksetIntegrationDevice>> ListAllLocksetDevicesByEntityTypeAsync(Guid tenantId,
        string entityType)
    {
        // Covers every settings row and filters on the linked row's IsEnabled, so devices under a
        // disabled setting are left out. It takes no cancellation token.
        await using var db = await _dbLocator.LocateDatabase(tenantId);
        return await db.LocksetIntegrationDevices
            .Where(d => d.DeletedOn == null &&
                        d.EntityType == entityType &&
                        d.IntegrationConfig.IsEnabled == true)
            .ToListAsync();
    }

    public async Task<IReadOnlyList<LocksetIntegrationDevice>> ListByEntityTypeAsync(Guid tenantId,
        int integrationConfigId, string entityType, CancellationToken ct = default)
    {
        await using var db = await _dbLocator.LocateDatabase(tenantId);
        return await db.LocksetIntegrationDevices
            .Where(e => e.DeletedOn == null &&
                        e.IntegrationConfigId == integrationConfigId &&
                        e.EntityType == entityType)
            .ToListAsync(ct);
    }

    public async Task<IReadOnlyList<LocksetIntegrationDevice>> ListByIntegrationConfigAsync(Guid tenantId,
        int integrationConfigId, CancellationToken ct = default)
    {
        await using var db = await _dbLocator.LocateDatabase(tenantId);
        return await db.LocksetIntegrationDevices
            .Where(e => e.DeletedOn == null &&
                        e.IntegrationConfigId == integrationConfigId)
            .ToListAsync(ct);
    }

    public async Task<IReadOnlyList<LocksetIntegrationDevice>> ListByLocalEntityAsync(Guid tenantId,
        string localEntityType, int localEntityId, CancellationToken ct = default)
    {
        await using var db = await _dbLocator.LocateDatabase(tenantId);

        // First step of two: collect device ids from links that are neither deleted nor unlinked
        // for this local record. For example, links to ids 4, 4 and 9 yield devices 4 and 9, and a
        // device whose own DeletedOn is set is dropped even if its link is live.
        var deviceIds = await db.LocksetIntegrationDeviceLinks
            .Where(l => l.DeletedOn == null &&
                        l.UnlinkedAt == null &&
                        l.LocalEntityType == localEntityType &&
                        l.LocalEntityId == localEntityId)
            .Select(l => l.IntegrationDeviceId)
            .ToListAsync(ct);

        // With no live links the method returns an empty array and skips the second query.
        if (!deviceIds.Any()) return Array.Empty<LocksetIntegrationDevice>();

        return await db.LocksetIntegrationDevices
            .Where(d => d.DeletedOn == null && deviceIds.Contains(d.Id))
            .ToListAsync(ct);
    }

    /// <summary>
    /// Finds the device by id even when it is deleted, sets Status to "Missing" and saves at once;
    /// the result is false when the id is absent.
    /// </summary>
    public async Task<bool> MarkAsMissingAsync(Guid tenantId, int id, CancellationToken ct = default)
    {
        await using var db = await _dbLocator.LocateDatabase(tenantId);
        var device = await db.LocksetIntegrationDevices
            .FirstOrDefaultAsync(d => d.Id == id, ct);
        if (device == null) return false;
        device.Status = "Missing";
        await db.SaveChangesAsync(ct);
        return true;
    }

    public async Task<LocksetIntegrationDevice> UpsertAsync(MainDatabaseContext db, Guid tenantId,
        LocksetIntegrationDevice entity, CancellationToken ct = default)
    {
        // Uses the same three-part key as GetByExternalKeyAsync among live rows only, so a deleted
        // device with that key leads to a new row.
        var existing = await db.LocksetIntegrationDevices.FirstOrDefaultAsync(d =>
            d.IntegrationConfigId == entity.IntegrationConfigId &&
            d.ExternalEntityId == entity.ExternalEntityId &&
            d.EntityType == entity.EntityType &&
            d.DeletedOn == null, ct);

        if (existing == null)
        {
            // This only begins tracking the entity, and the row is written when the caller saves.
            await db.AddAsync(entity, ct);
            return entity;
        }

        // These five fields are copied onto the stored row, while the key fields and DeletedOn
        // keep their values.
        existing.DisplayName = entity.DisplayName;
        existing.ExternalKey = entity.ExternalKey;
        existing.ParentExternalEntityId = entity.ParentExternalEntityId;
        existing.Status = entity.Status;
        existing.PayloadJson = entity.PayloadJson;
        return existing;
    }
}
