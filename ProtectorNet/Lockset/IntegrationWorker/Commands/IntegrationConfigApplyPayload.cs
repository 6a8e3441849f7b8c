/*
 * Immutable record naming the tenant, provider, gateway, lock and operation item for one
 * config-apply call.
 */
namespace ProtectorNet.Lockset.IntegrationWorker.Commands;

public sealed record IntegrationConfigApplyPayload(
    Guid TenantId,
    int IntegrationConfigId,
    string Provider,
    string GatewayExternalId,
    string LocksetExternalId,
    Guid OperationId,
    Guid OperationItemId,
    string? CorrelationId = null);
