/*
 * Deletes on the vendor every gateway of the integration config, as DeleteSingleGatewayStep deletes
 * one: a gateway already gone counts as deleted, a failure marks it out of sync and the run goes on.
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

public sealed partial class DeleteExternalGatewaysStep
{
    /// <summary>
    /// Returns Ok even when some vendor calls fail. The count in the message is the number of rows
    /// loaded, not successes: for example, 3 gateways with 1 failure still reports "3 gateways
    /// deleted from vendor."
    /// </summary>
    public async Task<StepResult> ExecuteAsync(LocksetIntegrationContext ctx, CancellationToken ct)
    {
        // Null is returned when either the factory or its result is null; in that case the step
        // succeeds without opening the database.
        var gatewayPort = ctx.Descriptor.GatewayPortFactory?.Invoke(ctx.ServiceProvider);
        if (gatewayPort is null)
            return StepResult.Ok("No GatewayPort configured — skipping gateway deletion.");

        var logger = ctx.ServiceProvider.GetRequiredService<ILogger<DeleteExternalGatewaysStep>>();
        // The tenant context lives until the method returns, so the rows loaded here stay tracked
        // for the save at the end.
        using var db = await ctx.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(ctx.TenantId);
        // Only rows not soft-deleted, belonging to this config, with EntityType exactly "Gateway"
        // are loaded.
        var gateways = await db.LocksetIntegrationDevices
            .Where(d => d.IntegrationConfigId == ctx.IntegrationConfigId && d.EntityType == "Gateway" && d.DeletedOn == null)
            .ToListAsync(ct);

        foreach (var gateway in gateways)
        {
            try
            {
                await gatewayPort.DeleteGatewayAsync(gateway.ExternalEntityId, ctx.IntegrationConfigId, ctx.ConfigJson, ct);
                gateway.VendorSyncStatus = VendorSyncStatus.InSync;
            }
            catch (Exception ex) when (DeprovisionHelpers.IsNotFound(ex))
            {
                logger.LogWarning("Gateway {GwId} not found on vendor — already deleted.", gateway.ExternalEntityId);
                gateway.VendorSyncStatus = VendorSyncStatus.InSync;
            }
            catch (Exception ex)
            {
                // This catch is reached only when IsNotFound returned false, because the filtered
                // catch above is tried first.
                logger.LogWarning(ex, "Could not delete gateway {GwId} from vendor — continuing.", gateway.ExternalEntityId);
                gateway.VendorSyncStatus = VendorSyncStatus.OutOfSync;
            }
        }
        // All statuses are saved together, once every gateway has been tried.
        await db.SaveChangesAsync(ct);
        return StepResult.Ok($"{gateways.Count} gateways deleted from vendor.");
    }
}
