/*
 * Gives the gateway-lockset deletion step its workflow name and scopes it to one gateway, keyed by
 * the integration key and that gateway's external id.
 */
using ProtectorNet.Lockset.Abstract;
using ProtectorNet.Lockset.Abstract.Models;

namespace ProtectorNet.Lockset.IntegrationEngine.Workflow.Steps.Deprovisioning;

/// <summary>
/// Deletes the lockset devices belonging to the gateway on the vendor.
/// </summary>
public sealed partial class DeleteGatewayLocksetsStep : ILocksetIntegrationStep
{
    public string Name => "deprovision.delete-gateway-locksets";

    /// <summary>
    /// Fails when GatewayExternalId is unset, so the context must carry a gateway id before the
    /// scope is requested.
    /// </summary>
    public ExecutionScope GetScope(LocksetIntegrationContext ctx)
        => new ExecutionScope.GatewayScope(ctx.IntegrationKey, ctx.GatewayExternalId!.Value);
}
