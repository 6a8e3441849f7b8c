/*
 * Numeric command codes. NoCommand is 0x10 (16), outside the 1 to 6 range of the operations.
 */
namespace ProtectorNet.UDPFirmwareUpdater.Server;

/// <summary> Commands the client recognizes. </summary>
public enum Commands
{
    LoginWithInfo = 1,
    EraseFlash = 2,
    ProgramFlash = 3,
    ReadCRC = 4,
    JumpToApp = 5,
    Logout = 6,
    NoCommand = 0x10,
}
