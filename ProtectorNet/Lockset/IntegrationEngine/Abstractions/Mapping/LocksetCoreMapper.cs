/*
 * Maps a vendor's gateway and lockset snapshots to the core panel and door they stand for: the
 * vendor's name (or its external id when it gives none) and whether the device is online.
 */
using ProtectorNet.Lockset.IntegrationEngine.Abstractions.Models.Types;

namespace ProtectorNet.Lockset.IntegrationEngine.Abstractions.Mapping;

public sealed class LocksetCoreMapper : ILocksetCoreMapper
{
    public CorePanelUpsert MapPanel(GatewaySnapshot gateway) =>
        new(string.IsNullOrWhiteSpace(gateway.Name) ? gateway.GatewayExternalId.Value : gateway.Name, gateway.Online);

    public CoreDoorUpsert MapDoor(LocksetSnapshot lockset) =>
        new(string.IsNullOrWhiteSpace(lockset.Name) ? lockset.LocksetExternalId.Value : lockset.Name, lockset.Online);
}
