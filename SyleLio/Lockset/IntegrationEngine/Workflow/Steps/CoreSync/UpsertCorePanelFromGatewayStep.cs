/*
 * Workflow step that reads a gateway snapshot from the context bag and upserts the matching core
 * panel through CorePanelSyncService. Its scope is the integration key plus the gateway id, read
 * after RequireGateway has been called. The step then stores the new panel id back in the bag for
 * later steps.
 */
using ProtectorNet.Lockset.Abstract;
using ProtectorNet.Lockset.Abstract.Models;
using ProtectorNet.Lockset.IntegrationEngine.Abstractions.Models.Types;
using ProtectorNet.Lockset.IntegrationEngine.CoreSync;

namespace ProtectorNet.Lockset.IntegrationEngine.Workflow.Steps.CoreSync;

public sealed class UpsertCorePanelFromGatewayStep : ILocksetIntegrationStep
{
    private readonly CorePanelSyncService _sync;

    public UpsertCorePanelFromGatewayStep(CorePanelSyncService sync) => _sync = sync;

    public string Name => nameof(UpsertCorePanelFromGatewayStep);

    public ExecutionScope GetScope(LocksetIntegrationContext ctx)
    {
        ctx.RequireGateway();
        return new ExecutionScope.GatewayScope(ctx.IntegrationKey, ctx.GatewayExternalId!.Value);
    }

    public async Task<StepResult> ExecuteAsync(LocksetIntegrationContext ctx, CancellationToken ct)
    {
        ctx.RequireGateway();

        // Fails with a message instead of throwing when the fetch step has not filled this key
        // with a GatewaySnapshot.
        if (!ctx.Bag.TryGetValue("GatewaySnapshot", out var o) || o is not GatewaySnapshot snap)
            return StepResult.Fail("GatewaySnapshot missing in context. Run FetchGatewaySnapshotStep first.");

        var corePanelId = await _sync.UpsertFromGatewayAsync(ctx.TenantId, ctx.IntegrationKey, snap, ct)
                                     .ConfigureAwait(false);

        // Later steps in the same run read the panel id under this key, and the assignment
        // overwrites any earlier value.
        ctx.Bag["CorePanelId"] = corePanelId;

        return StepResult.Ok($"Core panel upserted: {corePanelId}");
    }
}
