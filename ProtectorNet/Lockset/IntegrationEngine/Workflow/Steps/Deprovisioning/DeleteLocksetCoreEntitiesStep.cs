/*
 * Clears the local state of one lockset in a single tenant database. ExecuteAsync checks the
 * context ids and opens the tenant's database. It then stages changes in order: the device row and
 * its links, the active door and its map objects, snapshots and pending configures, and open jobs
 * with their items. Nothing is written until the one save at the end, and a second run finds
 * nothing left to change.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ProtectorNet.Db;
using ProtectorNet.Lockset.Abstract;
using ProtectorNet.Lockset.Abstract.Models;
using ProtectorNet.MultiTenant.Database;

namespace ProtectorNet.Lockset.IntegrationEngine.Workflow.Steps.Deprovisioning;

/// <summary>
/// Fallback local cleanup for deprovisioning: soft-deletes the lockset's
/// device row (removing its device links) and its door (removing the door's
/// map objects), hard-deletes lockset-scoped snapshots and pending configures,
/// and cancels the lockset's pending or running jobs and their open job items.
/// Idempotent — safe to re-run after a partial failure.
/// </summary>
public sealed class DeleteLocksetCoreEntitiesStep : ILocksetIntegrationStep
{
    public string Name => "deprovision.delete-lockset-core-entities";

    /// <summary>
    /// The scope key narrows to one lockset under one gateway of one integration.
    /// </summary>
    public ExecutionScope GetScope(LocksetIntegrationContext ctx) =>
        new ExecutionScope.LocksetScope(ctx.IntegrationKey, ctx.GatewayExternalId!.Value,
                                        ctx.LocksetExternalId!.Value);

    public async Task<StepResult> ExecuteAsync(LocksetIntegrationContext ctx,
                                               CancellationToken ct)
    {
        var logger = ctx.ServiceProvider.GetRequiredService<ILogger<DeleteLocksetCoreEntitiesStep>>();

        // Both guards return a failed result before any database is opened, and a config id of
        // zero counts as missing.
        if (!ctx.LocksetExternalId.HasValue)
            return StepResult.Fail("MISSING_LOCKSET_ID",
                "LocksetExternalId is required.");
        if (ctx.IntegrationConfigId == 0)
            return StepResult.Fail("MISSING_CONFIG_ID",
                "IntegrationConfigId is required.");

        var lockId = ctx.LocksetExternalId.Value.Value;
        var configId = ctx.IntegrationConfigId;
        // One timestamp is shared so the device and the door record the same deletion time.
        var now = DateTime.UtcNow;

        var tenantLocator = ctx.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
        // The tenant context is disposed when the method returns, after the save.
        using var db = await tenantLocator.LocateDatabase(ctx.TenantId);

        // ---- 1. Device matched by ExternalEntityId (Lockset type) --------
        var device = await db.LocksetIntegrationDevices
            .FirstOrDefaultAsync(d =>
                d.IntegrationConfigId == configId &&
                d.EntityType == "Lockset" &&
                d.ExternalEntityId == lockId, ct);

        // With no matching device row, the links and the device are left alone and the step goes
        // on to the door.
        if (device is not null)
        {
            // ---- Soft-delete device and remove its link rows ------------
            var links = await db.LocksetIntegrationDeviceLinks
                .Where(l => l.IntegrationDeviceId == device.Id)
                .ToListAsync(ct);
            db.LocksetIntegrationDeviceLinks.RemoveRange(links);

            // Keeps an earlier deletion time on a re-run, while Status is set every time.
            device.DeletedOn ??= now;
            device.Status = "Deleted";
        }

        // ---- 2. Door: soft-delete the active door whose
        // `ExternalDeviceId` is the lockset's external id.
        var door = await db.LocksetIntegrationDoors
            .FirstOrDefaultAsync(d =>
                d.IntegrationConfigId == configId &&
                d.ExternalDeviceId == lockId && d.DeletedOn == null, ct);

        // Only doors not yet deleted are fetched, so after a successful run a re-run finds none
        // and reports 0 doors.
        if (door is not null)
        {
            door.DeletedOn = now;

            // Hard-delete the door's map objects.
            var doorMapObjects = await db.MapObjects
                .Where(m => m.DoorId == door.Id)
                .ToListAsync(ct);
            db.MapObjects.RemoveRange(doorMapObjects);
        }

        // ---- 3. Hard-delete lockset-scoped core rows ----------------------
        var snapshots = await db.LocksetIntegrationSnapshots
            .Where(s => s.LocksetExternalId == lockId)
            .ToListAsync(ct);
        db.LocksetIntegrationSnapshots.RemoveRange(snapshots);

        var pending = await db.LocksetIntegrationPendingConfigures
            .Where(p => p.IntegrationConfigId == configId && p.LocksetExternalId == lockId)
            .ToListAsync(ct);
        db.LocksetIntegrationPendingConfigures.RemoveRange(pending);

        var jobs = await db.LocksetIntegrationJobs
            .Where(j => j.IntegrationConfigId == configId &&
                        j.LocksetExternalId == lockId &&
                        (j.Status == "Pending" || j.Status == "Running"))
            .ToListAsync(ct);

        foreach (var job in jobs)
        {
            var items = await db.LocksetIntegrationJobItems
                .Where(i => i.LocksetJobId == job.Id &&
                            (i.Status == "Pending" || i.Status == "WaitingCompletionResult"))
                .ToListAsync(ct);

            // Only items still Pending or WaitingCompletionResult become Skip, and items in other
            // states keep their status.
            foreach (var item in items)
            {
                item.Status = "Skip";
                item.ErrorDetail = "Cancelled — lockset deleted.";
            }

            // Once Failed, the job no longer matches the Pending/Running query, so a re-run
            // cancels 0 jobs.
            job.Status = "Failed";
        }

        // All staged removals and updates are applied in this one call, so a cancellation or
        // exception before it leaves the database unchanged.
        await db.SaveChangesAsync(ct);

        logger.LogInformation(
            "DeleteLocksetCoreEntities complete: lockset={LockId}, door={HasDoor}, {SnapCount} snapshot(s), {JobCount} job(s) cancelled.",
            lockId, door is not null, snapshots.Count, jobs.Count);

        // For example, a first run with a door, 2 snapshots and 1 open job gives "1 door, 2
        // snapshot(s), 1 job(s) cancelled".
        return StepResult.Ok(
            $"Local cleanup complete for lockset {lockId}: {(door is null ? 0 : 1)} door, " +
            $"{snapshots.Count} snapshot(s), {jobs.Count} job(s) cancelled.");
    }
}
