/*
 * Renames a door found by id, and creates integration door records for devices reported by a lock
 * gateway, reusing any record that already exists for the same configuration and external device.
 * A new door takes its defaults from the gateway's partition: the lowest-id schedule, holiday
 * group and up to two areas, skipping soft-deleted rows, and creation throws when any of these is
 * missing. New doors are only added to the caller's context; the caller saves that context and
 * owns it.
 */
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;

namespace ProtectorNet.Lockset.IntegrationEngine.Abstractions.Repositories;

public class CoreDoorRepository : ICoreDoorRepository
{
    /// <summary>
    /// Supplies the database context that UpsertAsync opens and then disposes itself.
    /// </summary>
    private readonly ITenantDatabaseLocator _dbLocator;

    public CoreDoorRepository(ITenantDatabaseLocator dbLocator) => _dbLocator = dbLocator;

    public async Task<int> UpsertAsync(Guid tenantId,int ?existingDoorId, string name, bool online, CancellationToken ct)
    {
        // A missing id throws rather than creating a door; this method never inserts.
        if (existingDoorId == null)
        {
            throw new ArgumentNullException(nameof(existingDoorId));
        }
       
        var db = await _dbLocator.LocateDatabase(tenantId);
        try
        {
            var door =
                await db!.Doors
                    .FirstOrDefaultAsync(
                        d => d.Id == existingDoorId.Value.GetHashCode(),
                        ct);

            // Zero tells the caller that no door with that id exists, and nothing is saved.
            if (door == null)
                return 0;

            // We have a “Core” door → update its name & save
            door.Name = name;
            await db.SaveChangesAsync(ct);

            return door.Id;
        }
        finally
        {
            // The context was opened here, so it is disposed here even when the query or the save
            // throws.
            db?.Dispose();
        }
    }

    
    public async Task<Door> CreateForIntegrationAsync(
        MainDatabaseContext db,
        Guid tenantId,
        int integrationConfigId,
        LocksetIntegrationDevice dev,
        LocksetIntegrationGateway gateway,
        CancellationToken ct)
    {
        // Looking up by config id and external device id first keeps a repeated device report from
        // adding a second door; soft-deleted rows are not matched, so a new door is created for a
        // deleted one.
        var existing = await ServiceExtensionHelpers.FilterSoftDeleted(db.Set<LocksetIntegrationDoor>())
            .FirstOrDefaultAsync(d =>
                d.IntegrationConfigId == integrationConfigId &&
                d.ExternalDeviceId    == dev.ExternalEntityId, ct);
        if (existing is not null)
            return existing;

        var partitionId = gateway.PartitionId;
        var siteId = gateway.SiteId;

        // When no customer has the gateway's customer id, this falls back to whichever customer
        // the query returns first.
        var customer =
            await db.Customers
                .Where(c => c.Id == gateway.CustomerId)
                .FirstOrDefaultAsync(ct) ??
            await db.Customers.FirstOrDefaultAsync(ct);
        if (customer is null)
            throw new InvalidOperationException("CoreDoorRepository: Customer nor found.");

        var tz = await ServiceExtensionHelpers.FilterSoftDeleted(db.DoorTimeZones)
            .Where(tz => tz.PartitionId == partitionId)
            .OrderBy(tz => tz.Id)
            .FirstOrDefaultAsync(ct);
        if (tz is null)
            throw new InvalidOperationException(
                $"CoreDoorRepository: DoorTimeZone not found for partition {partitionId}. " +
                $"Please create a DoorTimeZone first.");

        var hg =
             await ServiceExtensionHelpers.FilterSoftDeleted(db.HolidayDoorGroups)
            .Where(hg => hg.PartitionId == partitionId)
            .OrderBy(hg => hg.Id)
            .FirstOrDefaultAsync(ct);

        if (hg is null)
            throw new InvalidOperationException(
                $"CoreDoorRepository: No DoorTimeZone found for partition {partitionId}. " +
                $"Please create a DoorTimeZone first.");

        // Ordering by id and then taking two makes the lowest id the inside area and the next id
        // the outside area.
        var areas = await ServiceExtensionHelpers.FilterSoftDeleted(db.Areas)
            .Where(a => a.PartitionId == partitionId)
            .OrderBy(a => a.Id)
            .Take(2)
            .ToListAsync(ct);

        var insideArea = areas.ElementAtOrDefault(0)?.Id ?? 0;
        // With a single area, say id 7, both sides become 7 and the check below passes; with no
        // areas, both are 0 and it throws.
        var outsideArea = areas.ElementAtOrDefault(1)?.Id ?? areas.ElementAtOrDefault(0)?.Id ?? 0;

        if (insideArea == 0 || outsideArea == 0)
            throw new InvalidOperationException(
                $"CoreDoorRepository: At least 2 Areas are required for partition {partitionId}.");

        var door = new LocksetIntegrationDoor(dev, customer, gateway!)
        {
            IntegrationConfigId = integrationConfigId,
            DoorTimeZoneId = tz.Id,
            HolidayTimeZoneGroupId = hg.Id,
            InsideAreaId = insideArea,
            OutsideAreaId = outsideArea,
        };

        // AddAsync only tracks the door; it is written when the caller saves db.
        await db.AddAsync(door, ct);
        return door;
    }
}
