/*
 * Finds one lockset by listing every lockset on its gateway through the gateway port and matching
 * the external id, then stores a LocksetSnapshot under the bag key "LocksetSnapshot". The context
 * must carry both a gateway id and a lockset id, which RequireLockset checks at scope time and
 * again on execution.
 */
using ProtectorNet.Lockset.Abstract;
using ProtectorNet.Lockset.IntegrationEngine.Abstractions.Models.Types;
using ProtectorNet.Lockset.Abstract.Models;

namespace ProtectorNet.Lockset.IntegrationEngine.Workflow.Steps.Provisioning;

public sealed class FetchLocksetSnapshotStep : ILocksetIntegrationStep
{
    public string Name => "FetchLocksetSnapshotStep";

    public ExecutionScope GetScope(LocksetIntegrationContext ctx)
    {
        ctx.RequireLockset();
        return new ExecutionScope.LocksetScope(ctx.IntegrationKey, ctx.GatewayExternalId!.Value, ctx.LocksetExternalId!.Value);
    }

    public async Task<StepResult> ExecuteAsync(LocksetIntegrationContext ctx, CancellationToken ct)
    {
        ctx.RequireLockset();

        var port = ctx.Descriptor.GatewayPortFactory?.Invoke(ctx.ServiceProvider);
        if (port is null)
            return StepResult.Fail("NO_PORT", "GatewayPortFactory is not configured for this integration.");

        var locksets = await port.ListGatewayLocksetsAsync(
            ctx.GatewayExternalId!.Value.ToString(), ctx.IntegrationConfigId, ctx.ConfigJson, ct).ConfigureAwait(false);

        // LocksetExternalId is compared through its ToString form. A null list from the port and
        // an empty or unmatched list all end as NOT_FOUND.
        var match = locksets?.FirstOrDefault(l => l.ExternalId == ctx.LocksetExternalId!.Value.ToString());
        if (match is null)
            return StepResult.Fail("NOT_FOUND", $"Lockset '{ctx.LocksetExternalId}' not found.");

        // Online is always set to true; only Name and IsAccepted (in Raw) come from the vendor entry.
        ctx.Bag["LocksetSnapshot"] = new LocksetSnapshot {
            LocksetExternalId = ctx.LocksetExternalId!.Value, GatewayExternalId = ctx.GatewayExternalId!.Value,
            Name = match.Name, Online = true, Raw = { ["IsAccepted"] = match.IsAccepted } };

        return StepResult.Ok("Lockset snapshot fetched.");
    }
}
