/*
 * Removes the vendor site during deprovisioning, and classifies vendor errors as not-found by
 * their message text. DeleteExternalSiteStep skips when there is no ExternalSiteId or no config
 * port. Otherwise it opens the tenant's database, calls the port's DeleteSiteAsync, and saves
 * database changes whatever the outcome. Every path returns Ok, so a vendor failure never stops
 * the rest of the run. The lockset and gateway deletion steps declared here share the same
 * partition scope.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ProtectorNet.Lockset.Abstract;
using ProtectorNet.Lockset.Abstract.Gateways;
using ProtectorNet.Db.LocksetIntegations;
using ProtectorNet.Lockset.Abstract.Models;

namespace ProtectorNet.Lockset.IntegrationEngine.Workflow.Steps.Deprovisioning;

internal static class DeprovisionHelpers
{
    /// <summary>
    /// Matching uses the message text only and is case-sensitive apart from the two spellings
    /// checked. For example, "HTTP 404" and "Site not found" match, but "NOT FOUND" does not.
    /// </summary>
    public static bool IsNotFound(Exception ex) =>
        ex.Message.Contains("404") ||
        ex.Message.Contains("Not Found") ||
        ex.Message.Contains("not found");

    /// <summary>
    /// Deletes one lockset on the vendor and gives the status its device row takes: Deleted, also
    /// when the vendor no longer has it, or OutOfSync when the call fails (logged, not thrown).
    /// </summary>
    public static async Task<VendorSyncStatus> DeleteLocksetAsync(ILocksetGatewayPort gatewayPort, string gwId, string lockId,
        LocksetIntegrationContext ctx, ILogger logger, CancellationToken ct)
    {
        try
        {
            await gatewayPort.DeleteLocksetAsync(gwId, lockId, ctx.IntegrationConfigId, ctx.ConfigJson, ct);
            return VendorSyncStatus.DeletedOnVendor;
        }
        catch (Exception ex) when (IsNotFound(ex))
        {
            logger.LogWarning("Lockset {LockId} not found on vendor — already deleted.", lockId);
            return VendorSyncStatus.DeletedOnVendor;
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "Could not delete lockset {LockId} from vendor — continuing.", lockId);
            return VendorSyncStatus.OutOfSync;
        }
    }
}

public sealed partial class DeleteExternalLocksetsStep : ILocksetIntegrationStep
{
    public string Name => "deprovision.delete-external-locksets";

    /// <summary>
    /// This throws InvalidOperationException if CustomerId, SiteId or PartitionId is null.
    /// </summary>
    public ExecutionScope GetScope(LocksetIntegrationContext ctx) =>
        new ExecutionScope.PartitionScope(ctx.IntegrationKey, ctx.CustomerId!.Value, ctx.SiteId!.Value, ctx.PartitionId!.Value, ctx.SiteName);
}

public sealed partial class DeleteExternalGatewaysStep : ILocksetIntegrationStep
{
    public string Name => "deprovision.delete-external-gateways";

    public ExecutionScope GetScope(LocksetIntegrationContext ctx) =>
        new ExecutionScope.PartitionScope(ctx.IntegrationKey, ctx.CustomerId!.Value, ctx.SiteId!.Value, ctx.PartitionId!.Value, ctx.SiteName);
}

/// <summary>Deletes the vendor site. Uses IsNotFound so already-deleted sites are treated as success.</summary>
public sealed class DeleteExternalSiteStep : ILocksetIntegrationStep
{
    public string Name => "deprovision.delete-external-site";

    public ExecutionScope GetScope(LocksetIntegrationContext ctx) =>
        new ExecutionScope.PartitionScope(ctx.IntegrationKey, ctx.CustomerId!.Value, ctx.SiteId!.Value, ctx.PartitionId!.Value, ctx.SiteName);

    public async Task<StepResult> ExecuteAsync(LocksetIntegrationContext ctx, CancellationToken ct)
    {
        var logger = ctx.ServiceProvider.GetRequiredService<ILogger<DeleteExternalSiteStep>>();

        // With no vendor id there is nothing to delete remotely, so the step reports success
        // rather than failure.
        if (string.IsNullOrWhiteSpace(ctx.ExternalSiteId))
            return StepResult.Ok("No ExternalSiteId — skipping vendor site deletion.");

        var configPort = ctx.Descriptor.ConfigPortFactory?.Invoke(ctx.ServiceProvider);
        if (configPort is null)
            return StepResult.Ok("No ConfigPort configured — skipping vendor site deletion.");

        var dbLocator = ctx.ServiceProvider.GetRequiredService<ProtectorNet.MultiTenant.Database.ITenantDatabaseLocator>();
        // The tenant database context is disposed when the method returns, after whichever
        // SaveChangesAsync call runs.
        using var db = await dbLocator.LocateDatabase(ctx.TenantId);

        // An IntegrationConfigId of 0 skips the lookup and leaves config null.
        ProtectorNet.Db.LocksetIntegrationConfig? config = ctx.IntegrationConfigId != 0
            ? await db.LocksetIntegrationConfigs.FirstOrDefaultAsync(c => c.Id == ctx.IntegrationConfigId, ct)
            : null;

        try
        {
            await configPort.DeleteSiteAsync(
                externalSiteId: ctx.ExternalSiteId!,
                integrationConfigId: ctx.IntegrationConfigId,
                configJson: ctx.ConfigJson,
                ct: ct);

            // SaveChangesAsync follows the vendor call on all three paths, so pending tenant
            // database changes are saved whether the delete succeeded, found nothing or failed.
            await db.SaveChangesAsync(ct);
            return StepResult.Ok($"Site {ctx.ExternalSiteId} deleted from vendor.");
        }
        catch (Exception ex) when (DeprovisionHelpers.IsNotFound(ex))
        {
            // ✅ Already gone on vendor side — treat as success, proceed to local cleanup
            logger.LogWarning("Site {SiteId} not found on vendor — already deleted. Continuing with local cleanup.", ctx.ExternalSiteId);
            await db.SaveChangesAsync(ct);
            return StepResult.Ok($"Site {ctx.ExternalSiteId} was already gone from vendor.");
        }
        catch (Exception ex)
        {
            // ✅ Non-fatal — vendor delete failed but we still cleanup locally
            logger.LogWarning(ex, "Could not delete site {SiteId} from vendor — continuing with local cleanup.", ctx.ExternalSiteId);
            // The exception is only logged, and its message is carried into the Ok result text.
            await db.SaveChangesAsync(ct);
            return StepResult.Ok($"Vendor site deletion skipped (error: {ex.Message}) — continuing with local cleanup.");
        }
    }
}
