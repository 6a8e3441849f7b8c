/*
 * Answers whether a gateway external id belongs to an integration config of a tenant, and forgets a
 * config's answers when its gateways change.
 */
namespace ProtectorNet.Lockset.IntegrationWorker.Hosting;

public interface ILocksetGatewayOwnership
{
    Task<bool> IsGatewayOwnedAsync(Guid tenantId, int configId, string gatewayExternalId, CancellationToken ct);
    void Invalidate(Guid tenantId, int configId);
}
