/*
 * Workflow step that reads a lockset snapshot left in the context bag by an earlier step and
 * upserts the matching core door through CoreDoorSyncService. Both methods call RequireLockset
 * before the gateway and lockset ids are read with the null-forgiving operator. The scope combines
 * the integration key with those two ids, and the returned door id is used only in the success
 * message.
 */
using ProtectorNet.Lockset.Abstract;
using ProtectorNet.Lockset.Abstract.Models;
using ProtectorNet.Lockset.IntegrationEngine.Abstractions.Models.Types;
using ProtectorNet.Lockset.IntegrationEngine.CoreSync;

namespace ProtectorNet.Lockset.IntegrationEngine.Workflow.Steps.CoreSync;

public sealed class UpsertCoreDoorFromLocksetStep : ILocksetIntegrationStep
{
    private readonly CoreDoorSyncService _sync;

    public UpsertCoreDoorFromLocksetStep(CoreDoorSyncService sync)
    {
        _sync = sync;
    }

    public string Name => nameof(UpsertCoreDoorFromLocksetStep);

    public ExecutionScope GetScope(LocksetIntegrationContext ctx)
    {
        ctx.RequireLockset();
        return new ExecutionScope.LocksetScope(
            ctx.IntegrationKey,
            ctx.GatewayExternalId!.Value,
            ctx.LocksetExternalId!.Value);
    }

    public async Task<StepResult> ExecuteAsync(LocksetIntegrationContext ctx, CancellationToken ct)
    {
        ctx.RequireLockset();

        // A missing entry, or one holding another type, ends the step with a failed result instead
        // of an exception.
        if (!ctx.Bag.TryGetValue("LocksetSnapshot", out var o) || o is not LocksetSnapshot snap)
            return StepResult.Fail("LocksetSnapshot missing in context. Run FetchLocksetSnapshotStep first.");

        var coreDoorId = await _sync.UpsertFromLocksetAsync(ctx.TenantId, ctx.IntegrationKey, snap, ct)
                                    .ConfigureAwait(false);

        return StepResult.Ok($"Core door upserted: {coreDoorId}");
    }
}
