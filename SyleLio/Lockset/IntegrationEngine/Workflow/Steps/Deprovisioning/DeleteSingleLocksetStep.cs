/*
 * Removes one lockset from the vendor through the integration's gateway port and records the
 * outcome on the tenant's matching device row. ExecuteAsync checks the ids, builds the port from
 * the descriptor's factory, opens the tenant database, finds the device row, then calls the
 * vendor. A not-found reply marks the row DeletedOnVendor, any other exception marks it OutOfSync, and
 * every path past the id checks returns Ok, so later steps still run.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ProtectorNet.Db;
using ProtectorNet.Db.LocksetIntegations;
using ProtectorNet.Lockset.Abstract;
using ProtectorNet.Lockset.Abstract.Models;
using ProtectorNet.MultiTenant.Database;

namespace ProtectorNet.Lockset.IntegrationEngine.Workflow.Steps.Deprovisioning;

/// <summary>
/// Step: deprovision.delete-single-lockset
///
/// Scope: LocksetScope
/// Deletes a single lockset from the vendor.
///
/// Finds the integration device for this lockset, calls DeleteLocksetAsync, and updates
/// VendorSyncStatus to DeletedOnVendor on success or NotFound, and to OutOfSync on any other failure.
/// </summary>
public sealed class DeleteSingleLocksetStep : ILocksetIntegrationStep
{
    public string Name => "deprovision.delete-single-lockset";

    /// <summary>
    /// Both nullable ids are unwrapped with .Value here, so they must already be set when the scope
    /// is requested.
    /// </summary>
    public ExecutionScope GetScope(LocksetIntegrationContext ctx) =>
        new ExecutionScope.LocksetScope(ctx.IntegrationKey, ctx.GatewayExternalId!.Value, ctx.LocksetExternalId!.Value);

    public async Task<StepResult> ExecuteAsync(LocksetIntegrationContext ctx, CancellationToken ct)
    {
        var logger = ctx.ServiceProvider.GetRequiredService<ILogger<DeleteSingleLocksetStep>>();

        if (!ctx.GatewayExternalId.HasValue)
            return StepResult.Fail("MISSING_GATEWAY_ID", "GatewayExternalId is required.");
        if (!ctx.LocksetExternalId.HasValue)
            return StepResult.Fail("MISSING_LOCKSET_ID", "LocksetExternalId is required.");

        var gwId   = ctx.GatewayExternalId.Value.Value;
        var lockId = ctx.LocksetExternalId.Value.Value;

        // If there is no factory, or the factory returns null, the step succeeds without touching
        // the database or the vendor.
        var gatewayPort = ctx.Descriptor.GatewayPortFactory?.Invoke(ctx.ServiceProvider);
        if (gatewayPort is null)
            return StepResult.Ok("No GatewayPort configured — skipping lockset deletion.");

        var dbLocator = ctx.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
        using var db = await dbLocator.LocateDatabase(ctx.TenantId);

        // The row is fetched before the vendor call so that every branch can update it; if no row
        // exists, the vendor delete still runs and only the status write is skipped.
        var device = await db.Set<LocksetIntegrationDevice>()
            .Where(d => d.IntegrationConfigId == ctx.IntegrationConfigId
                     && d.EntityType == "Lockset"
                     && d.ExternalEntityId == lockId)
            .FirstOrDefaultAsync(ct);

        try
        {
            await gatewayPort.DeleteLocksetAsync(gwId, lockId, ctx.IntegrationConfigId, ctx.ConfigJson, ct);
            if (device is not null)
            {
                device.VendorSyncStatus = VendorSyncStatus.DeletedOnVendor;
                await db.SaveChangesAsync(ct);
            }
            return StepResult.Ok($"Lockset {lockId} deleted from vendor.");
        }
        catch (Exception ex) when (DeprovisionHelpers.IsNotFound(ex))
        {
            // The when filter sends not-found errors here before the general handler, and such a
            // lockset counts as deleted.
            logger.LogWarning("Lockset {LockId} not found on vendor — already deleted.", lockId);
            if (device is not null)
            {
                device.VendorSyncStatus = VendorSyncStatus.DeletedOnVendor;
                await db.SaveChangesAsync(ct);
            }
            return StepResult.Ok($"Lockset {lockId} was already gone from vendor.");
        }
        catch (Exception ex)
        {
            // The row becomes OutOfSync, but Ok is still returned, so the failed deletion shows
            // only in that status.
            logger.LogWarning(ex, "Could not delete lockset {LockId} from vendor — continuing.", lockId);
            if (device is not null)
            {
                device.VendorSyncStatus = VendorSyncStatus.OutOfSync;
                await db.SaveChangesAsync(ct);
            }
            return StepResult.Ok("Vendor lockset deletion skipped — continuing.");
        }
    }
}
