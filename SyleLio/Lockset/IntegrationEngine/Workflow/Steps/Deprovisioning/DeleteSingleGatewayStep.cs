/*
 * Deletes one gateway on the vendor through the descriptor's gateway port, then records the
 * outcome on the matching local Gateway device. A vendor success or a not-found error marks the
 * device Success, and any other error marks it Fail. Every outcome after the id check returns Ok,
 * so deprovisioning always continues past this step.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Lockset.Abstract;
using ProtectorNet.Lockset.Abstract.Models;
using ProtectorNet.Db.LocksetIntegations;

namespace ProtectorNet.Lockset.IntegrationEngine.Workflow.Steps.Deprovisioning;

/// <summary>
/// Deletes the gateway itself on the vendor.
/// Records the vendor sync status on the local Gateway device record.
/// NotFound on vendor is treated as success (already gone).
/// </summary>
public sealed class DeleteSingleGatewayStep : ILocksetIntegrationStep
{
    public string Name => "deprovision.delete-single-gateway";

    /// <summary>
    /// Unlike ExecuteAsync, this does not check GatewayExternalId first and fails when it is unset.
    /// </summary>
    public ExecutionScope GetScope(LocksetIntegrationContext ctx)
        => new ExecutionScope.GatewayScope(ctx.IntegrationKey, ctx.GatewayExternalId!.Value);

    public async Task<StepResult> ExecuteAsync(LocksetIntegrationContext ctx, CancellationToken ct)
    {
        var logger = ctx.ServiceProvider.GetRequiredService<ILogger<DeleteSingleGatewayStep>>();

        // This is the only failing result the step can return.
        if (!ctx.GatewayExternalId.HasValue)
            return StepResult.Fail("MISSING_GATEWAY_ID", "GatewayExternalId is required.");

        // The first Value unwraps the nullable, and the second takes the raw id out of the
        // external-id wrapper.
        var gwId = ctx.GatewayExternalId.Value.Value;
        // A missing factory and a factory that returns null both end in the skip below, which
        // touches no database.
        var gatewayPort = ctx.Descriptor.GatewayPortFactory?.Invoke(ctx.ServiceProvider);

        if (gatewayPort == null)
            return StepResult.Ok("No GatewayPort configured — skipping gateway deletion.");

        var dbLocator = ctx.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
        using var db = await dbLocator.LocateDatabase(ctx.TenantId);

        // The device is looked up before the vendor call so every branch can record a status. It
        // is null when no local record exists, and then SaveChanges has nothing to write.
        var gatewayDevice = await db.LocksetIntegrationDevices
            .FirstOrDefaultAsync(d =>
                d.IntegrationConfigId == ctx.IntegrationConfigId &&
                d.EntityType == "Gateway" &&
                d.ExternalEntityId == gwId, ct);

        try
        {
            await gatewayPort.DeleteGatewayAsync(gwId, ctx.IntegrationConfigId, ctx.ConfigJson, ct);

            if (gatewayDevice != null)
                gatewayDevice.VendorSyncStatus = VendorSyncStatus.InSync;

            await db.SaveChangesAsync(ct);

            return StepResult.Ok($"Gateway {gwId} deleted from vendor.");
        }
        catch (Exception ex) when (DeprovisionHelpers.IsNotFound(ex))
        {
            logger.LogWarning("Gateway {GwId} not found on vendor — already deleted.", gwId);

            if (gatewayDevice != null)
                gatewayDevice.VendorSyncStatus = VendorSyncStatus.InSync;

            await db.SaveChangesAsync(ct);

            return StepResult.Ok($"Gateway {gwId} was already gone from vendor.");
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "Could not delete gateway {GwId} from vendor — continuing with local cleanup.", gwId);

            if (gatewayDevice != null)
                gatewayDevice.VendorSyncStatus = VendorSyncStatus.OutOfSync;

            await db.SaveChangesAsync(ct);

            // Returns Ok even though the vendor call failed, so the OutOfSync status on the device is
            // the only record of the failure.
            return StepResult.Ok($"Vendor gateway deletion skipped — continuing.");
        }
    }
}
