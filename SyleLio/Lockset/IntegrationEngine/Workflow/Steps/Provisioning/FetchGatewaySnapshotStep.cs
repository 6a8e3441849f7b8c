/*
 * Reads one gateway's details through the integration's gateway port and stores a GatewaySnapshot
 * under the bag key "GatewaySnapshot" for later steps. The context must name a gateway, and
 * RequireGateway checks this both when the scope is built and again on execution.
 */
using ProtectorNet.Lockset.Abstract;
using ProtectorNet.Lockset.IntegrationEngine.Abstractions.Models.Types;
using ProtectorNet.Lockset.Abstract.Models;

namespace ProtectorNet.Lockset.IntegrationEngine.Workflow.Steps.Provisioning;

public sealed class FetchGatewaySnapshotStep : ILocksetIntegrationStep
{
    public string Name => "FetchGatewaySnapshotStep";

    public ExecutionScope GetScope(LocksetIntegrationContext ctx)
    {
        ctx.RequireGateway();
        return new ExecutionScope.GatewayScope(ctx.IntegrationKey, ctx.GatewayExternalId!.Value);
    }

    public async Task<StepResult> ExecuteAsync(LocksetIntegrationContext ctx, CancellationToken ct)
    {
        ctx.RequireGateway();

        var port = ctx.Descriptor.GatewayPortFactory?.Invoke(ctx.ServiceProvider);
        if (port is null)
            return StepResult.Fail("NO_PORT", "GatewayPortFactory is not configured for this integration.");

        var dto = await port.GatewayDetailAsync(
            ctx.GatewayExternalId!.Value.ToString(), ctx.IntegrationConfigId, ctx.ConfigJson, ct).ConfigureAwait(false);

        if (dto is null)
            return StepResult.Fail("NOT_FOUND", $"Gateway '{ctx.GatewayExternalId}' not found.");

        // The gateway counts as online if the vendor flags it either online or connected, e.g.
        // IsOnline=false with IsConnected=true gives true.
        ctx.Bag["GatewaySnapshot"] = new GatewaySnapshot {
            GatewayExternalId = ctx.GatewayExternalId!.Value, Name = dto.Name,
            Online = dto.IsOnline || dto.IsConnected };

        return StepResult.Ok("Gateway snapshot fetched.");
    }
}
