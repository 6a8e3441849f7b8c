/*
 * Update phases are numbered 1 to 5 in order, and Inactive = 0 stands for no update.
 */
namespace ProtectorNet.Controllers.Gen1.Status;

public enum FirmwareUpdateStatus
{
    Inactive   = 0,
    Erasing    = 1,
    Bootloader = 2,
    Uploading  = 3,
    CRC        = 4,
    Restart    = 5,
}
