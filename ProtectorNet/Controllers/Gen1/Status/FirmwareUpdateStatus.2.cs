/*
 * Six firmware update stages; Inactive is 0, the default.
 */
namespace ProtectorNet.Controllers.Gen1.Status;

public enum FirmwareUpdateStatus
{
    Inactive,
    Erasing,
    Bootloader,
    Uploading,
    CRC,
    Restart
}
