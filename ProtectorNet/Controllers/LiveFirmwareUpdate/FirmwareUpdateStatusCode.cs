/*
 * Start result codes: Started = 0x00, failures from 0x01 to 0x03, and GenericError = 0xFF as the
 * catch-all.
 */
namespace ProtectorNet.Controllers.LiveFirmwareUpdate;

public enum FirmwareUpdateStatusCode
{
    Started = 0x00,

    FileNotFound = 0x01,

    FirmwareTypeMismatch = 0x02,

    InvalidFirmwareFile = 0x03,

    GenericError = 0xFF
}
