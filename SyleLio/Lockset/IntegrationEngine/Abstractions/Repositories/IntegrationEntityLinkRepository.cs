/*
 * Looks up and records which external lock-system records match local doors and panels, in the
 * per-customer database found through the tenant locator. Lookups find an external device or
 * gateway by integration key plus reference type and value, then read its link rows, which count
 * as active only while both DeletedOn and UnlinkedAt are null. Most methods open their own context
 * and dispose it in a finally block, while UpsertDoorLinkAsync works in a context the caller
 * supplies.
 */
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Db;
using ProtectorNet.Lockset.Abstract;
using ProtectorNet.Lockset.Abstract.Repositories;
using ProtectorNet.MultiTenant.Database;

namespace ProtectorNet.Lockset.IntegrationEngine.Abstractions.Repositories;

public class IntegrationEntityLinkRepository : IIntegrationEntityLinkRepository
{
    private readonly ITenantDatabaseLocator _dbLocator;

    public IntegrationEntityLinkRepository(ITenantDatabaseLocator dbLocator)
        => _dbLocator = dbLocator;

    public async Task<string?> GetExternalSiteIdAsync(
        Guid tenantId, int customerId, int siteId, int partitionId,
        string integrationKey, CancellationToken ct = default)
    {
        // Each call gets a fresh context, and the finally block disposes it even when the query
        // throws or is cancelled.
        var db = await _dbLocator.LocateDatabase(tenantId);
        try
        {
            // Rows with a null ExternalSiteId are filtered out, so a config that exists but has no
            // site id returns null, just as a missing config does.
            return await db.LocksetIntegrationConfigs
                .Where(c =>
                    c.CustomerId == customerId &&
                    c.SiteId == siteId &&
                    c.PartitionId == partitionId &&
                    c.IntegrationKey == integrationKey &&
                    c.ExternalSiteId != null)
                .Select(c => c.ExternalSiteId)
                .FirstOrDefaultAsync(ct);
        }
        finally { db?.Dispose(); }
    }

    public async Task<int?> FindCoreDoorIdAsync(
        Guid tenantId, IntegrationKey integrationKey, ExternalRef locksetExternalId, CancellationToken ct)
    {
        var db = await _dbLocator.LocateDatabase(tenantId);
        try
        {
            var device = await db.LocksetIntegrationDevices
                .FirstOrDefaultAsync(d =>
                    d.IntegrationConfig.IntegrationKey == integrationKey.Value &&
                    d.ExternalEntityId == locksetExternalId.Value,
                    ct);
            // No device row means this external reference is unknown, so the result is null rather
            // than an error.
            if (device is null) return null;

            // Links that were replaced stay in the table with UnlinkedAt set; only the one still
            // active is read here.
            var link = await db.LocksetIntegrationDeviceLinks
                .FirstOrDefaultAsync(l =>
                    l.IntegrationDeviceId == device.Id &&
                    l.LocalEntityType == "Door" &&
                    l.DeletedOn == null &&
                    l.UnlinkedAt == null,
                    ct);
            return link?.LocalEntityId;
        }
        finally { db?.Dispose(); }
    }

    public async Task<int?> FindCorePanelIdAsync(
        Guid tenantId, IntegrationKey integrationKey, ExternalRef gatewayExternalId, CancellationToken ct)
    {
        var db = await _dbLocator.LocateDatabase(tenantId);
        try
        {
            var gateway = await db.LocksetIntegrationGateways
                .FirstOrDefaultAsync(g =>
                    g.IntegrationConfig.IntegrationKey == integrationKey.Value &&
                    g.ExternalDeviceId == gatewayExternalId.Value,
                    ct);
            // The panel id comes from the gateway row's own column, not from a link row, and is
            // null when no gateway matches.
            return gateway?.Id;
        }
        finally { db?.Dispose(); }
    }

    /// <summary>
    /// The caller owns db: nothing here saves or disposes it, so the unlink stamp and the new row
    /// persist only when the caller saves.
    /// </summary>
    public async Task UpsertDoorLinkAsync(MainDatabaseContext db, LocksetIntegrationDevice localDevice,
                                          int coreDoorId, CancellationToken ct)
    {
        var active = await db.LocksetIntegrationDeviceLinks
            .FirstOrDefaultAsync(x =>
                x.IntegrationDeviceId == localDevice.Id &&
                x.LocalEntityType == "Door" &&
                x.LocalEntityId == coreDoorId &&
                x.DeletedOn == null &&
                x.UnlinkedAt == null, ct);
        // An active link to this exact door means nothing changes, so repeated syncs do not stack
        // duplicate rows.
        if (active != null) return;

        // For example, a device linked to door 7 and called with door 9 finds no active link to 9,
        // finds the link to 7 here, closes it and then adds a link to 9.
        var oldLink = await db.LocksetIntegrationDeviceLinks
            .Where(x =>
                x.IntegrationDeviceId == localDevice.Id &&
                x.LocalEntityType == "Door" &&
                x.DeletedOn == null &&
                x.UnlinkedAt == null)
            .FirstOrDefaultAsync(ct);
        // The old link is closed with a timestamp rather than removed.
        if (oldLink != null) oldLink.UnlinkedAt = DateTime.UtcNow;

        await db.AddAsync(new LocksetIntegrationDeviceLink
        {
            IntegrationDeviceId = localDevice.Id,
            LocalEntityType = "Door",
            LocalEntityId = coreDoorId,
            LinkedAt = DateTime.UtcNow,
            UnlinkedAt = null,
            DeletedOn = null
        }, ct);
    }

    public async Task UpsertExternalSiteIdAsync(
        Guid tenantId, int customerId, int siteId, int partitionId,
        string integrationKey, string externalSiteId,
        CancellationToken ct = default)
    {
        var db = await _dbLocator.LocateDatabase(tenantId);
        try
        {
            var config = await db.LocksetIntegrationConfigs
                .Where(c =>
                    c.CustomerId == customerId &&
                    c.SiteId == siteId &&
                    c.PartitionId == partitionId &&
                    c.IntegrationKey == integrationKey)
                .FirstOrDefaultAsync(ct);
            // Only an existing config is updated; when none matches, the call returns without
            // adding a row.
            if (config is null) return;

            config.ExternalSiteId = externalSiteId;
            await db.SaveChangesAsync(ct);
        }
        finally { db?.Dispose(); }
    }

    public async Task UpsertPanelLinkAsync(
        Guid tenantId, IntegrationKey integrationKey,
        ExternalRef gatewayExternalId, int corePanelId,
        CancellationToken ct)
    {
        var db = await _dbLocator.LocateDatabase(tenantId);
        try
        {
            // Gateways are matched among the device rows by integration key and reference, the
            // same way doors are.
            var device = await db.LocksetIntegrationDevices
                .FirstOrDefaultAsync(d =>
                    d.IntegrationConfig.IntegrationKey == integrationKey.Value &&
                    d.ExternalEntityId == gatewayExternalId.Value,
                    ct);
            // An unknown gateway leaves the database untouched.
            if (device is null) return;

            var exists = await db.LocksetIntegrationDeviceLinks
                .AnyAsync(l =>
                    l.IntegrationDeviceId == device.Id &&
                    l.LocalEntityType == "Panel" &&
                    l.LocalEntityId == corePanelId &&
                    l.DeletedOn == null &&
                    l.UnlinkedAt == null,
                    ct);
            // Active links from this device to other panels are left as they are, so a device can
            // hold several active panel links.
            if (exists) return;

            await db.LocksetIntegrationDeviceLinks.AddAsync(new LocksetIntegrationDeviceLink
            {
                IntegrationDeviceId = device.Id,
                LocalEntityType = "Panel",
                LocalEntityId = corePanelId,
                LinkedAt = DateTime.UtcNow
            }, ct);

            // Unlike the door upsert, this saves at once in its own context.
            await db.SaveChangesAsync(ct);
        }
        finally { db?.Dispose(); }
    }
}
