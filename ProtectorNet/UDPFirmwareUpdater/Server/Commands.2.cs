/*
 * Fixed numeric codes naming each firmware-update command, with NoCommand set apart at 0x10.
 */
namespace ProtectorNet.UDPFirmwareUpdater.Server;

public enum Commands
{
    LoginWithInfo = 0x01,
    EraseFlash = 0x02,
    ProgramFlash = 0x03,
    ReadCRC = 0x04,
    JumpToApp = 0x05,
    Logout = 0x06,
    NoCommand = 0x10,
}
