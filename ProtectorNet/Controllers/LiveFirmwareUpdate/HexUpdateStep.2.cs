/*
 * Live update steps with display text from Description attributes. Idle is 0 and Erase_Flash is 2;
 * the steps after it count up implicitly, so Program_Flash is 3, Read_CRC is 4 and Switch_App is
 * 5.
 */
using System.ComponentModel;

namespace ProtectorNet.Controllers.LiveFirmwareUpdate
{
    public enum HexUpdateStep
    {
        [Description("Error")]
        Idle = 0,

        [Description("Erasing")]
        Erase_Flash = 2,

        [Description("Upload")]
        Program_Flash,

        [Description("Verify")]
        Read_CRC,

        [Description("Restart")]
        Switch_App
    }
}
