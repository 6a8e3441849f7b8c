/*
 * Description attributes give each step a display label, and Idle shows as Error. Steps 2 to 5
 * have the same numbers as Commands EraseFlash through JumpToApp.
 */
using System.ComponentModel;

namespace ProtectorNet.Controllers.LiveFirmwareUpdate;

public enum HexUpdateStep
{
    [Description("Error")]
    Idle = 0,
    [Description("Erasing")]
    Erase_Flash = 2,
    [Description("Upload")]
    Program_Flash = 3,
    [Description("Verify")]
    Read_CRC = 4,
    [Description("Restart")]
    Switch_App = 5
}
