/*
 * Renames a core panel found by id for the gateway it stands for, as CoreDoorRepository does for
 * doors: it never inserts (a missing id throws), answers 0 when no live panel has that id, and
 * opens and disposes the tenant's database itself.
 */
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;

namespace ProtectorNet.Lockset.IntegrationEngine.Abstractions.Repositories;

public class CorePanelRepository : ICorePanelRepository
{
    private readonly ITenantDatabaseLocator _dbLocator;

    public CorePanelRepository(ITenantDatabaseLocator dbLocator) => _dbLocator = dbLocator;

    public async Task<int> UpsertAsync(Guid tenantid, int? existingPanelId, string name, bool online, CancellationToken ct)
    {
        if (existingPanelId == null)
            throw new ArgumentNullException(nameof(existingPanelId));

        await using var db = await _dbLocator.LocateDatabase(tenantid);
        var panel = await db.Panels.FirstOrDefaultAsync(p => p.Id == existingPanelId.Value && p.DeletedOn == null, ct);
        if (panel == null)
            return 0;

        panel.Name = name;
        await db.SaveChangesAsync(ct);
        return panel.Id;
    }
}
