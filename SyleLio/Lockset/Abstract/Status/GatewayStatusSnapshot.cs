/*
 * Record equality compares every field, so two snapshots match only when all values agree.
 */
namespace ProtectorNet.Lockset.Abstract.Status;

public sealed record GatewayStatusSnapshot(
    Guid TenantId,
    IntegrationKey Provider,
    string GatewayId,
    string PanelMacAddress,
    DateTimeOffset LastSeenAt,
    bool IsOnline,
    string Summary = null
);
