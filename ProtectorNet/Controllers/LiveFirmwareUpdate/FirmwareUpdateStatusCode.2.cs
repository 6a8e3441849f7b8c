/*
 * Firmware update result codes: Started is 0, FileNotFound is implicitly 1, and GenericError is
 * 255.
 */
namespace ProtectorNet.Controllers.LiveFirmwareUpdate
{
    public enum FirmwareUpdateStatusCode
    {
        // STATUS 관련.
        Started = 0,
        FileNotFound,

        GenericError = 255
    }
}
