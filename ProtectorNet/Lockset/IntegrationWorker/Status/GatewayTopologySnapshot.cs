namespace ProtectorNet.Lockset.IntegrationWorker.Status;

/// <summary>Topology snapshot of a gateway for one integration.</summary>
public sealed record GatewayTopologySnapshot(
    Guid TenantId,
    string IntegrationKey,
    int IntegrationConfigId,
    string GatewayExternalId,
    int GatewayId,
    IReadOnlyList<GatewayTopologyNode> Nodes);

/// <summary>One device entry in a gateway topology.</summary>
public sealed record GatewayTopologyNode(
    Guid ExternalId,
    Guid ParentExternalId,
    int DeviceType,
    int Node,
    int ParentNode,
    string Decibels,
    int RawSignalStrength,
    Controllers.Gen1.Status.Enums.SignalStrength? Signal,
    int? DoorId,
    string? DoorName);
