/*
 * Tears down one gateway's records in the tenant database only, without contacting any outside
 * service. ExecuteAsync first loads the gateway's child lockset device rows and the gateway's own
 * device row. Their ids and external ids are then used to find mapping links, doors, map objects,
 * snapshots, pending configure rows and open jobs. Devices, doors and the gateway are soft-deleted
 * by setting DeletedOn, while map objects, snapshots and pending configure rows are removed
 * outright. Every change is tracked and written by one SaveChangesAsync at the end, so nothing is
 * saved if an earlier query fails or is cancelled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Db;
using ProtectorNet.Db.LocksetIntegations;
using ProtectorNet.Lockset.Abstract;
using ProtectorNet.Lockset.Abstract.Models;
using ProtectorNet.MultiTenant.Database;

namespace ProtectorNet.Lockset.IntegrationEngine.Workflow.Steps.Deprovisioning;

/// <summary>
/// Local-only teardown for gateway decommission.
/// Cancels outstanding jobs, soft-deletes lockset/gateway staging rows, doors and the gateway,
/// removes map objects, snapshots and pending configure rows, and unlinks device mapping rows.
/// </summary>
public sealed class DeleteGatewayCoreEntitiesStep : ILocksetIntegrationStep
{
    public string Name => "deprovision.delete-gateway-core-entities";

    public ExecutionScope GetScope(LocksetIntegrationContext ctx) =>
        new ExecutionScope.GatewayScope(ctx.IntegrationKey, ctx.GatewayExternalId!.Value);

    public async Task<StepResult> ExecuteAsync(LocksetIntegrationContext ctx, CancellationToken ct)
    {
        var logger = ctx.ServiceProvider.GetRequiredService<ILogger<DeleteGatewayCoreEntitiesStep>>();

        // Both checks run before any database work, so a failed precondition returns without
        // opening the tenant database. A config id of 0 counts as unset.
        if (!ctx.GatewayExternalId.HasValue)
            return StepResult.Fail("MISSING_GATEWAY_ID", "GatewayExternalId is required.");
        if (ctx.IntegrationConfigId == 0)
            return StepResult.Fail("MISSING_CONFIG_ID", "IntegrationConfigId is required.");

        var gwId = ctx.GatewayExternalId.Value.Value;
        var configId = ctx.IntegrationConfigId;
        // The same timestamp goes into every DeletedOn, UnlinkedAt and UpdatedAt below, so all
        // rows touched by one run carry the same time.
        var now = DateTime.UtcNow;

        var locator = ctx.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
        // The located context is disposed when the method returns. Every entity changed below is
        // tracked by it and saved only by the final SaveChangesAsync.
        using var ldb = await locator.LocateDatabase(ctx.TenantId);

        // 1. Lockset device rows parented to the gateway
        var allDevices = await ldb.LocksetIntegrationDevices
            .Where(d => d.IntegrationConfigId == configId
                     && d.EntityType == "Lockset"
                     && d.ParentExternalEntityId == gwId)
            .ToListAsync(ct);

        // Device ids drive the mapping lookup. The non-blank external ids key the door, snapshot,
        // pending-configure and lock-job lookups. A lockset with a blank external id is still
        // soft-deleted but takes part in none of those lookups.
        var allDeviceIds = allDevices.Select(d => d.Id).ToList();
        var locksetExternalIds = allDevices
            .Where(d => !string.IsNullOrWhiteSpace(d.ExternalEntityId))
            .Select(d => d.ExternalEntityId!)
            .ToList();

        // Resolve gateway device row (EntityType == "Gateway" with matching ExternalEntityId)
        var gwDevice = await ldb.LocksetIntegrationDevices
            .Where(d => d.IntegrationConfigId == configId
                     && d.EntityType == "Gateway"
                     && d.ExternalEntityId == gwId)
            .FirstOrDefaultAsync(ct);

        // Include the gateway device so its own mapping rows are unlinked as well.
        var allDeviceIdsForMapLookup = allDeviceIds.ToList();
        if (gwDevice != null) allDeviceIdsForMapLookup.Add(gwDevice.Id);

        // 2. Unlink device mappings
        if (allDeviceIdsForMapLookup.Any())
        {
            // Only links that are still active are loaded, so running the step again leaves
            // earlier unlink times unchanged.
            var links = await ldb.LocksetIntegrationDeviceLinks
                .Where(l => allDeviceIdsForMapLookup.Contains(l.IntegrationDeviceId) && l.UnlinkedAt == null)
                .ToListAsync(ct);
            foreach (var link in links)
                link.UnlinkedAt = now;
        }

        // 3. Soft-delete device staging rows
        foreach (var d in allDevices)
        {
            // ??= keeps the original deletion time on rows that are already soft-deleted. Status,
            // sync status and UpdatedAt are overwritten on every run.
            d.DeletedOn ??= now;
            d.Status = "Deleted";
            d.VendorSyncStatus = VendorSyncStatus.InSync;
            d.UpdatedAt = now;
        }

        // 4. Soft-delete doors and remove their map objects
        if (locksetExternalIds.Any())
        {
            // Doors already soft-deleted are skipped, so their original DeletedOn is kept and
            // their map objects are not looked at again.
            var doors = await ldb.LocksetIntegrationDoors
                .Where(d => locksetExternalIds.Contains(d.ExternalDeviceId) && d.DeletedOn == null)
                .ToListAsync(ct);
            foreach (var d in doors)
                d.DeletedOn = now;

            var doorIds = doors.Select(d => d.Id).ToList();
            // Map objects are hard-deleted, so a door leaves the floor plan while the door row
            // stays as a soft-deleted record.
            var mapObjects = await ldb.MapObjects
                .Where(m => m.DoorId.HasValue && doorIds.Contains(m.DoorId.Value))
                .ToListAsync(ct);
            ldb.MapObjects.RemoveRange(mapObjects);
        }

        // 5. Soft-delete gateway staging
        if (gwDevice != null)
        {
            gwDevice.DeletedOn ??= now;
            gwDevice.Status = "Deleted";
            gwDevice.VendorSyncStatus = VendorSyncStatus.InSync;
            gwDevice.UpdatedAt = now;
        }

        // 6. Soft-delete the gateway and remove lockset snapshots
        var gateway = await ldb.LocksetIntegrationGateways
            .Where(p => p.IntegrationConfigId == (int?)configId
                     && p.ExternalDeviceId == gwId
                     && p.DeletedOn == null)
            .FirstOrDefaultAsync(ct);
        // The (int?) cast above lets the int config id be compared with a nullable column. If the
        // gateway is already soft-deleted it is not found, gateway stays null, and the result
        // message reports 0.
        if (gateway != null)
            gateway.DeletedOn = now;

        if (locksetExternalIds.Any())
        {
            var panels = await ldb.LocksetIntegrationSnapshots
                .Where(s => locksetExternalIds.Contains(s.LocksetExternalId))
                .ToListAsync(ct);
            ldb.LocksetIntegrationSnapshots.RemoveRange(panels);
        }

        // 7. Remove pending configure rows
        if (locksetExternalIds.Any())
        {
            var pending = await ldb.LocksetIntegrationPendingConfigures
                .Where(p => locksetExternalIds.Contains(p.LocksetExternalId))
                .ToListAsync(ct);
            ldb.LocksetIntegrationPendingConfigures.RemoveRange(pending);
        }

        // 8. Cancel outstanding gateway/lockset jobs
        var jobs = await ldb.LocksetIntegrationJobs
            .Where(j => j.IntegrationConfigId == configId
                     && j.GatewayExternalId == gwId
                     && (j.Status == "Pending" || j.Status == "Running"))
            .ToListAsync(ct);

        // Lock-level jobs with no gateway id are caught through their lockset's external id. When
        // there are no lockset external ids, this query is skipped and an empty list is used.
        var lockJobs = locksetExternalIds.Any()
            ? await ldb.LocksetIntegrationJobs
                .Where(j => j.IntegrationConfigId == configId
                         && j.GatewayExternalId == null
                         && j.LocksetExternalId != null
                         && locksetExternalIds.Contains(j.LocksetExternalId)
                         && (j.Status == "Pending" || j.Status == "Running"))
                .ToListAsync(ct)
            : new List<LocksetIntegrationJob>();

        var allJobs = jobs.Concat(lockJobs).ToList();
        // Items are queried once per job. For example, two gateway jobs and one lock job mean
        // three item queries. Pending and WaitingCompletionResult items become Skip, while items
        // in other states keep their status.
        foreach (var job in allJobs)
        {
            var items = await ldb.LocksetIntegrationJobItems
                .Where(i => i.LocksetJobId == job.Id
                         && (i.Status == "Pending" || i.Status == "WaitingCompletionResult"))
                .ToListAsync(ct);
            foreach (var item in items)
            {
                item.Status = "Skip";
                item.ErrorDetail = "Cancelled — gateway deleted.";
            }
            // The job is marked Failed instead of being removed, so the job and its items stay as
            // a record.
            job.Status = "Failed";
        }

        // This is the only save: the unlinks, soft-deletes, removals and job cancellations all
        // commit together.
        await ldb.SaveChangesAsync(ct);

        logger.LogInformation(
            "DeleteGatewayCoreEntities complete: gateway={GwId}, {LockCount} lockset(s), {DoorCount} door(s), {JobCount} job(s) cancelled.",
            gwId, allDevices.Count, locksetExternalIds.Count, allJobs.Count);

        // The lockset count includes device rows without an external id. The panel count is 1 only
        // when an active gateway row was found.
        return StepResult.Ok(
            $"Local cleanup complete for gateway {gwId}: {allDevices.Count} lockset(s), {(gateway != null ? 1 : 0)} panel, {allJobs.Count} job(s) cancelled.");
    }
}
