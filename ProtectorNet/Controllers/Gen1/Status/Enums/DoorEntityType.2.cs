/*
 * Five door kinds; Managed is 0 and so is the default.
 */
namespace ProtectorNet.Controllers.Gen1.Status.Enums
{
    public enum DoorEntityType
    {
        Managed,
        Unmanaged,
        Monitored,
        Aperio,
        EngageLockset
    }
}
