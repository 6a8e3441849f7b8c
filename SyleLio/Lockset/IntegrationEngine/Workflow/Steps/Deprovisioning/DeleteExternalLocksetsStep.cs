/*
 * Deletes on the vendor every lockset of the integration config, each through its gateway, as
 * DeleteSingleLocksetStep deletes one; failures are recorded on the devices and the run goes on.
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

public sealed partial class DeleteExternalLocksetsStep
{
    /// <summary>
    /// Loads every lockset of the config, whatever its gateway; DeleteGatewayLocksetsStep narrows
    /// the same query to one parent.
    /// </summary>
    public async Task<StepResult> ExecuteAsync(LocksetIntegrationContext ctx, CancellationToken ct)
    {
        // When there is no port, the step returns success without loading or changing any rows.
        var gatewayPort = ctx.Descriptor.GatewayPortFactory?.Invoke(ctx.ServiceProvider);
        if (gatewayPort is null)
            return StepResult.Ok("No GatewayPort configured — skipping lockset deletion.");

        var logger = ctx.ServiceProvider.GetRequiredService<ILogger<DeleteExternalLocksetsStep>>();
        using var db = await ctx.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(ctx.TenantId);
        var locksets = await db.LocksetIntegrationDevices
            .Where(d => d.IntegrationConfigId == ctx.IntegrationConfigId && d.EntityType == "Lockset" && d.DeletedOn == null)
            .ToListAsync(ct);

        // Each row's own ParentExternalEntityId is passed as the gateway, and the status
        // DeleteLocksetAsync returns is stored unchanged. Locksets are deleted one at a time.
        foreach (var device in locksets)
            device.VendorSyncStatus = await DeprovisionHelpers.DeleteLocksetAsync(gatewayPort, device.ParentExternalEntityId, device.ExternalEntityId, ctx, logger, ct);
        // One save writes every returned status at once.
        await db.SaveChangesAsync(ct);
        return StepResult.Ok($"{locksets.Count} locksets deleted from vendor.");
    }
}
