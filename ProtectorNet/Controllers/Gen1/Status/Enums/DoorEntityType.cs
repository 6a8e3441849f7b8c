/*
 * Door kinds numbered implicitly from Managed = 0 up to DormaEplex = 9.
 */
namespace ProtectorNet.Controllers.Gen1.Status.Enums;

public enum DoorEntityType
{
    Managed = 0,
    Unmanaged,
    Monitored,
    Aperio,
    EngageLockset,
    AssaLockset,
    EvoSaffire,
    TorneTra,
    LocksetIntegration,
    DormaEplex
}
