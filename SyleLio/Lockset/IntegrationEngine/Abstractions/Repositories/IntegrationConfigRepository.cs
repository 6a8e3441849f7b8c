/*
 * Reads and writes per-site integration settings rows, opening a new tenant database context for
 * each call and disposing it when the call ends. GetByIdAsync is the exception and queries a
 * context the caller supplies. Every lookup except the one by id returns only enabled rows, so a
 * row switched off by DeleteAsync drops out of GetAsync, GetBySiteIdAsync, ListAsync and the
 * upsert match. UpsertAsync and InsertAsync set CreatedAt from the injected time provider only
 * when they add a row.
 */
using Microsoft.EntityFrameworkCore;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Lockset.Abstract.Repositories;
using ProtectorNet.MultiTenant.Database;

namespace ProtectorNet.Lockset.IntegrationEngine.Abstractions.Repositories;

public class IntegrationConfigRepository : IIntegrationConfigRepository
{
    private readonly ITenantDatabaseLocator _dbLocator;
    private readonly ITimeProvider _timeProvider;

    public IntegrationConfigRepository(
        ITenantDatabaseLocator dbLocator,
        ITimeProvider timeProvider)
    {
        _dbLocator = dbLocator;
        _timeProvider = timeProvider;
    }

    /// <summary>
    /// Matches customer, site, partition and integration key together, and returns null when no
    /// enabled row has all four.
    /// </summary>
    public async Task<LocksetIntegrationConfig?> GetAsync(
        int customerId, int siteId, int partitionId,
        string integrationKey, CancellationToken ct = default)
    {
        await using var db = await _dbLocator.LocateDatabase(Guid.Empty);
        return await db.LocksetIntegrationConfigs
            .FirstOrDefaultAsync(c =>
                c.CustomerId == customerId &&
                c.SiteId == siteId &&
                c.PartitionId == partitionId &&
                c.IntegrationKey == integrationKey &&
                c.IsEnabled == true, ct);
    }

    /// <summary>
    /// Finds the enabled setting that an outside service refers to by its own site id, or null when
    /// there is none.
    /// </summary>
    public async Task<LocksetIntegrationConfig?> GetBySiteIdAsync(Guid tenantId,
        string integrationKey, string externalSiteId, CancellationToken ct = default)
    {
        await using var db = await _dbLocator.LocateDatabase(tenantId);
        return await db.LocksetIntegrationConfigs
            .FirstOrDefaultAsync(c =>
                c.IntegrationKey == integrationKey &&
                c.ExternalSiteId == externalSiteId &&
                c.IsEnabled == true, ct);
    }

    /// <summary>
    /// Runs on the caller's context, so the returned entity stays tracked there and the caller
    /// controls disposal. Site and Partition are loaded with it, and disabled rows are returned as
    /// well.
    /// </summary>
    public async Task<LocksetIntegrationConfig?> GetByIdAsync(
        Guid tenantId, MainDatabaseContext db,
        string integrationKey,
        int id, CancellationToken ct = default)
    {
        return await db.LocksetIntegrationConfigs
            .Include(c => c.Site).Include(c => c.Partition)
            .FirstOrDefaultAsync(
                c => c.IntegrationKey == integrationKey && c.Id == id, ct);
    }

    public async Task<IReadOnlyList<LocksetIntegrationConfig>> ListAsync(
        Guid tenantId,
        string integrationKey, CancellationToken ct = default)
    {
        await using var db = await _dbLocator.LocateDatabase(tenantId);
        return await db.LocksetIntegrationConfigs
            .Where(c =>
                c.IntegrationKey == integrationKey &&
                c.IsEnabled == true)
            .ToListAsync(ct);
    }

    public async Task<LocksetIntegrationConfig> UpsertAsync(Guid tenantId,
        LocksetIntegrationConfig entity, CancellationToken ct = default)
    {
        await using var db = await _dbLocator.LocateDatabase(tenantId);

        // The match covers enabled rows only, so a disabled row with the same integration key,
        // customer, site and partition is never updated; a new row is added beside it instead.
        var existing = await db.LocksetIntegrationConfigs.FirstOrDefaultAsync(c =>
            c.IntegrationKey == entity.IntegrationKey &&
            c.CustomerId == entity.CustomerId &&
            c.SiteId == entity.SiteId &&
            c.PartitionId == entity.PartitionId &&
            c.IsEnabled == true, ct);

        if (existing == null)
        {
            // CreatedAt is set only on this insert path, so an update keeps the stored creation
            // time.
            entity.CreatedAt = _timeProvider.Now();

            db.LocksetIntegrationConfigs.Add(entity);
            await db.SaveChangesAsync(ct);
            return entity;
        }

        // Only these four fields are copied onto the stored row, and the key fields and CreatedAt
        // keep their values. Passing IsEnabled false hides the row from later matches, as
        // DeleteAsync does.
        existing.ConfigJson = entity.ConfigJson;
        existing.IsEnabled = entity.IsEnabled;
        existing.Name = entity.Name;
        existing.ExternalSiteId = entity.ExternalSiteId;
        await db.SaveChangesAsync(ct);
        return existing;
    }

    /// <summary>
    /// Soft delete that clears IsEnabled and keeps the row. It returns false when the id is absent,
    /// and true again when the row was already disabled.
    /// </summary>
    public async Task<bool> DeleteAsync(int id, CancellationToken ct = default)
    {
        await using var db = await _dbLocator.LocateDatabase(Guid.Empty);
        var config = await db.LocksetIntegrationConfigs
            .FirstOrDefaultAsync(c => c.Id == id, ct);
        if (config == null) return false;
        config.IsEnabled = false;
        await db.SaveChangesAsync(ct);
        return true;
    }

    /// <summary>
    /// Adds a new row every time, with no check for an existing enabled row, unlike UpsertAsync.
    /// </summary>
    public async Task<LocksetIntegrationConfig> InsertAsync(Guid tenantId,
        LocksetIntegrationConfig entity, CancellationToken ct = default)
    {
        await using var db = await _dbLocator.LocateDatabase(tenantId);
        entity.CreatedAt = _timeProvider.Now();
        db.LocksetIntegrationConfigs.Add(entity);
        await db.SaveChangesAsync(ct);
        return entity;
    }
}
