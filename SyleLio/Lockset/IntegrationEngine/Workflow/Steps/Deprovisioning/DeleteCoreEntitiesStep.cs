/*
 * Soft-deletes one integration config's local records in the tenant database and disables the
 * config, then tries to stop its live session. ExecuteAsync loads the config's devices first,
 * because their ids pick the links to remove. It then stamps devices, panels and doors with one
 * shared UTC time, removes map objects for the doors stamped in this run, and disables the config.
 * A single SaveChangesAsync commits all of this before the session stop, so a failed stop never
 * undoes the cleanup.
 */
using ProtectorNet.Db;
using ProtectorNet.Lockset.Abstract;
using ProtectorNet.Lockset.Abstract.Models;
using ProtectorNet.MultiTenant.Database;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace ProtectorNet.Lockset.IntegrationEngine.Workflow.Steps.Deprovisioning;

/// <summary>
/// Soft-deletes the local Devices, Gateways (panels) and Doors of an integration
/// config, removes their device links and MapObjects, and deactivates the
/// LocksetIntegrationConfig.
/// </summary>
public sealed class DeleteCoreEntitiesStep : ILocksetIntegrationStep
{
    public string Name => "deprovision.delete-core-entities";

    /// <summary>
    /// Each `!.Value` throws InvalidOperationException if CustomerId, SiteId or PartitionId is
    /// null.
    /// </summary>
    public ExecutionScope GetScope(LocksetIntegrationContext ctx) =>
        new ExecutionScope.PartitionScope(
            ctx.IntegrationKey,
            ctx.CustomerId!.Value,
            ctx.SiteId!.Value,
            ctx.PartitionId!.Value,
            ctx.SiteName);

    public async Task<StepResult> ExecuteAsync(LocksetIntegrationContext ctx, CancellationToken ct)
    {
        // Zero counts as unset, and the step fails before it resolves any service or opens the
        // database.
        if (ctx.IntegrationConfigId == 0)
            return StepResult.Fail("MISSING_CONFIG_ID",
                "IntegrationConfigId is required.");

        var logger = ctx.ServiceProvider.GetRequiredService<ILogger<DeleteCoreEntitiesStep>>();
        var locator = ctx.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
        // TenantId selects the database, and the using declaration disposes the context when the
        // method returns.
        using var db = await locator.LocateDatabase(ctx.TenantId);

        var now        = DateTime.UtcNow;
        var configId   = ctx.IntegrationConfigId;
        // Has no DeletedOn filter, so devices soft-deleted earlier are loaded again and counted in
        // the log and result.
        var deviceIds  = await db.LocksetIntegrationDevices
                            .Where(d => d.IntegrationConfigId == configId)
                            .ToListAsync(ct);

        var deviceIdList = deviceIds.Select(d => d.Id).ToList();

        // Remove any links pointing to these devices before soft-deleting them
        if (deviceIdList.Any())
        {
            var links = await db.LocksetIntegrationDeviceLinks
                .Where(l => deviceIdList.Contains(l.IntegrationDeviceId))
                .ToListAsync(ct);
            
            // RemoveRange only marks the links; the rows are deleted at the save below.
            db.LocksetIntegrationDeviceLinks.RemoveRange(links);
            logger.LogInformation("DeleteCoreEntities: removing {Count} device link(s).", links.Count);
        }
        
        // Soft-delete Devices
        foreach (var d in deviceIds)
        {
            // An existing DeletedOn is kept, so a rerun does not move the original deletion time,
            // but the status is set every time.
            d.DeletedOn = d.DeletedOn.HasValue ? d.DeletedOn : now;
            d.VendorSyncStatus = ProtectorNet.Db.LocksetIntegations.VendorSyncStatus.DeletedOnVendor;
        }

        // Soft-delete Gateways / Panels (same config)
        var gateways = await db.LocksetIntegrationGateways
            .Where(p => p.IntegrationConfigId == configId && p.DeletedOn == null)
            .ToListAsync(ct);
        // Only panels not yet deleted are loaded, so on a rerun the panel count covers just newly
        // deleted ones.
        foreach (var p in gateways)
            p.DeletedOn = now;

        // Soft-delete Doors (same config)
        var doors = await db.Set<LocksetIntegrationDoor>()
            .Where(d => d.IntegrationConfigId == configId && d.DeletedOn == null)
            .ToListAsync(ct);
        foreach (var door in doors)
            door.DeletedOn = now;

        // Remove MapObjects that reference deleted doors.
        var doorIdList = doors.Select(d => d.Id).ToList();
        // doorIdList holds only doors stamped in this run, so map objects of doors deleted earlier
        // are not found; with no doors the query returns nothing.
        var mapObjects = await db.MapObjects
            .Where(m => m.DoorId != null && doorIdList.Contains(m.DoorId.Value))
            .ToListAsync(ct);
        db.MapObjects.RemoveRange(mapObjects);

        // Collect external device IDs of the locksets.
        var vendorReferences = deviceIds
            .Where(d => d.EntityType == "Lockset" && !string.IsNullOrWhiteSpace(d.ExternalEntityId))
            .Select(d => d.ExternalEntityId!)
            .ToList();

        // Deactivate config
        var config = await db.LocksetIntegrationConfigs
            .FirstOrDefaultAsync(c => c.Id == configId, ct);
        // A missing config is not an error, and the soft-deletes are still saved.
        if (config != null)
        {
            config.IsEnabled = false;
            config.UpdatedAt = now;
        }

        // Commits the link and map object removals, soft-deletes and config change together.
        await db.SaveChangesAsync(ct);
        logger.LogInformation(
            "DeleteCoreEntities complete: {DeviceCount} device(s), {PanelCount} panel(s), " +
            "{DoorCount} door(s) soft-deleted. Config {ConfigId} deactivated.",
            deviceIds.Count, gateways.Count, doors.Count, configId);

        // Stop any live MQTT session for this config.
        var sessionManager = ctx.ServiceProvider.GetService<ILocksetSessionManager>();
        if (sessionManager != null)
        {
            // GetService returns null when no manager is registered, so stopping is optional; any
            // exception, cancellation included, is logged and swallowed, and the step still
            // succeeds.
            try { await sessionManager.StopSessionAsync(ctx.TenantId, configId, ct); }
            catch (Exception ex)
            { logger.LogWarning(ex, "Could not stop MQTT session for config {ConfigId}.", configId); }
        }

        // With three devices, one already deleted, and two live panels, this reports 3 devices but
        // 2 panels.
        return StepResult.Ok(
            $"Local cleanup complete: {deviceIds.Count} device(s), {gateways.Count} panel(s), " +
            $"{doors.Count} door(s) removed. Config {configId} deactivated.");
    }
}
