/*
 * Firmware file formats. PrBin = 0 is the default value of an unset field.
 */
namespace ProtectorNet.Controllers.Gen1.Firmware;

public enum FirmwareFileFormat
{
    PrBin = 0,

    Hex = 1,
}
