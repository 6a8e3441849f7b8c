/*
 * Deletes on the vendor every lockset the gateway holds, as DeleteSingleLocksetStep deletes one: a
 * lockset already gone counts as deleted, a failure marks it out of sync and the run goes on.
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

public sealed partial class DeleteGatewayLocksetsStep
{
    /// <summary>
    /// Unlike the other deprovisioning steps, a missing gateway id is a failure, not a skip. It is
    /// checked before the port lookup, so the step fails even when no port is configured.
    /// </summary>
    public async Task<StepResult> ExecuteAsync(LocksetIntegrationContext ctx, CancellationToken ct)
    {
        if (!ctx.GatewayExternalId.HasValue)
            return StepResult.Fail("MISSING_GATEWAY_ID", "GatewayExternalId is required.");
        // Unwraps the nullable, then takes the ExternalRef's inner value, which both filters the
        // rows and names the gateway in vendor calls.
        var gwId = ctx.GatewayExternalId.Value.Value;

        var gatewayPort = ctx.Descriptor.GatewayPortFactory?.Invoke(ctx.ServiceProvider);
        if (gatewayPort is null)
            return StepResult.Ok("No GatewayPort configured — skipping lockset deletion.");

        var logger = ctx.ServiceProvider.GetRequiredService<ILogger<DeleteGatewayLocksetsStep>>();
        using var db = await ctx.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(ctx.TenantId);
        // Only locksets whose ParentExternalEntityId equals gwId are loaded, so locksets of other
        // gateways are left alone.
        var locksets = await db.LocksetIntegrationDevices
            .Where(d => d.IntegrationConfigId == ctx.IntegrationConfigId && d.EntityType == "Lockset"
                     && d.ParentExternalEntityId == gwId && d.DeletedOn == null)
            .ToListAsync(ct);

        // gwId is passed for every row; the filter above ensures it equals each row's parent.
        foreach (var device in locksets)
            device.VendorSyncStatus = await DeprovisionHelpers.DeleteLocksetAsync(gatewayPort, gwId, device.ExternalEntityId, ctx, logger, ct);
        await db.SaveChangesAsync(ct);
        // The count is the number of rows loaded, including any whose deletion failed.
        return StepResult.Ok($"{locksets.Count} locksets of gateway {gwId} deleted from vendor.");
    }
}
