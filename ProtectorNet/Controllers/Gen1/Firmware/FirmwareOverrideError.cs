/*
 * Result codes for a firmware override choice. None = 0 is also the default value.
 */
namespace ProtectorNet.Controllers.Gen1.Firmware;

public enum FirmwareOverrideError
{
    None       = 0,
    OtherFamily = 1,
    InvalidFile = 2,
    Ambiguous   = 3,
}
