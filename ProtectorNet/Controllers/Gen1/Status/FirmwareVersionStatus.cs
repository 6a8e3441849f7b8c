/*
 * Implicit values: Outdated is 0, Optional 1 and Latest 2. Reordering the members changes these
 * numbers.
 */
namespace ProtectorNet.Controllers.Gen1.Status;

public enum FirmwareVersionStatus
{
    Outdated,
    Optional,
    Latest
}
