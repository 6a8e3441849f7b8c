/*
 * Makes one of the lock vendor's access devices an Evo door in the tenant database. The site's Evo locks
 * of one partition hang off one door panel of the "Evo-Saffire" model (made with the first lock; it has
 * no hardware, so its address is a random one of the MAC form); each lock gets its inside reader, which
 * access groups assign, area 0 of the site inside and out, and the partition's default door schedules.
 */
using System.Security.Cryptography;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;

namespace ProtectorNet.Kaba.LocalServer;

public class KabaLocalServer : IKabaLocalServer
{
    private const string EvoSaffireModel = "Evo-Saffire";
    private readonly ITenantDatabaseLocator _databaseLocator;

    public KabaLocalServer(ITenantDatabaseLocator databaseLocator)
    {
        _databaseLocator = databaseLocator;
    }

    public async Task<EvoSaffireLockset> AddKabaDeviceAsDoor(Guid tenantId, string deviceId, string name, string description, int partitionId, int siteId)
    {
        await using var db = await _databaseLocator.LocateDatabase(tenantId);
        var site = await db.Sites.FirstAsync(s => s.Id == siteId);
        var partition = await db.Partitions.Include(p => p.Customer).FirstAsync(p => p.Id == partitionId);
        var panel = await db.Panels.OfType<DoorPanel>().Include(p => p.Doors).FilterSoftDeleted()
            .FirstOrDefaultAsync(p => p.PanelModel == EvoSaffireModel && p.SiteId == siteId && p.PartitionId == partitionId);
        if (panel == null)
        {
            panel = new DoorPanel(partition.Customer, partition, EvoSaffireModel, site, EvoSaffireModel,
                string.Empty, Convert.ToHexString(RandomNumberGenerator.GetBytes(6)), 0);
            db.Panels.Add(panel);
        }

        var door = new EvoSaffireLockset(partition.Customer, panel, name, description, panel.Doors.Count) { KabaEvoDeviceId = deviceId };
        // As a lock linked at a Schlage gateway: area 0 of the site is both its inside and outside area.
        var area = await db.Areas.FirstOrDefaultAsync(a => a.SiteId == siteId && a.AreaNumber == 0);
        (door.InsideArea, door.OutsideArea) = (area, area);
        // As the doors a new panel brings: the partition's "always card" door schedule and its "no holidays" group, else its first ones.
        door.DoorTimeZone = await db.DoorTimeZones.FilterSoftDeleted().Where(z => z.PartitionId == partitionId)
            .OrderBy(z => z.Name == Lang.DefaultNames.Door_TimeZone_AlwaysCard ? 0 : 1).FirstAsync();
        door.HolidayTimeZoneGroup = await db.HolidayDoorGroups.FilterSoftDeleted().Where(g => g.PartitionId == partitionId)
            .OrderBy(g => g.Name == Lang.DefaultNames.HolidayGroup_NoHolidays ? 0 : 1).FirstAsync();
        door.InsideReader = new Reader(partition.Customer, panel, name, description, door.IndexOnPanel ?? 0);
        db.Add(door);
        await db.SaveChangesAsync();
        return door;
    }
}
