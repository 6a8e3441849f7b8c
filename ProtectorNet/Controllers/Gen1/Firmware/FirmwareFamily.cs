/*
 * Firmware family tag. None = 0 is the default value of an unset field.
 */
namespace ProtectorNet.Controllers.Gen1.Firmware;

public enum FirmwareFamily
{
    None   = 0,
    ODM    = 1,
    PRS    = 2,
}
