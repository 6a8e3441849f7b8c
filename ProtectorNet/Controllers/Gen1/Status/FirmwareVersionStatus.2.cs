/*
 * Firmware version standing; Outdated is 0, so an unset value reads as Outdated.
 */
namespace ProtectorNet.Controllers.Gen1.Status;

public enum FirmwareVersionStatus
{
    Outdated,
    Optional,
    Latest
}
