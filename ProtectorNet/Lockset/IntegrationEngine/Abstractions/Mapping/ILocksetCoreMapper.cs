/*
 * Maps gateway snapshots to panel upserts and lockset snapshots to door upserts, each reduced to a
 * name and an online flag.
 */
namespace ProtectorNet.Lockset.IntegrationEngine.Abstractions.Mapping;

using ProtectorNet.Lockset.IntegrationEngine.Abstractions.Models.Types;

public sealed record CorePanelUpsert(
    string Name,
    bool Online
);

public sealed record CoreDoorUpsert(
    string Name,
    bool Online
);

public interface ILocksetCoreMapper
{
    CorePanelUpsert MapPanel(GatewaySnapshot gateway);
    CoreDoorUpsert MapDoor(LocksetSnapshot lockset);
}
