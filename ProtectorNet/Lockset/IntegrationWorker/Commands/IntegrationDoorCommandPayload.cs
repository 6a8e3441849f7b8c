/*
 * Carries one door command for a worker: the tenant, config, provider, gateway, device, the
 * command kind and an optional correlation id.
 */
using ProtectorNet.Lockset.Abstract.Commands;

namespace ProtectorNet.Lockset.IntegrationWorker.Commands;

public sealed record IntegrationDoorCommandPayload(
    Guid TenantId,
    int IntegrationConfigId,
    string Provider,
    string GatewayExternalId,
    string DeviceExternalId,
    DoorCommandKind Command,
    string? CorrelationId = null);
