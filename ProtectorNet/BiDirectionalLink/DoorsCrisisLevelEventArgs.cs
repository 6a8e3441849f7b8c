/*
 * Carries one crisis security level for a tenant, applied to every door index in a map keyed by
 * panel. LocalWebServerLink.SetCrisisModeOnDoors raises it.
 */
using ProtectorNet.Db;

namespace ProtectorNet.BiDirectionalLink;

public class DoorsCrisisLevelEventArgs : LinkEventArgsBase
{
    public Dictionary<string, List<int>> DoorsByPanel { get; }
    public SecurityLevel CrisisLevel { get; }

    public DoorsCrisisLevelEventArgs(Guid tenantId, SecurityLevel crisisLevel, Dictionary<string, List<int>> doors) : base(tenantId)
    {
        DoorsByPanel = doors;
        CrisisLevel = crisisLevel;
    }
}
