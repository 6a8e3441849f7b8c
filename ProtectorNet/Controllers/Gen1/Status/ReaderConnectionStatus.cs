/*
 * Reader link states; SecureOnline = 2 is kept separate from plain Online = 1.
 */
namespace ProtectorNet.Controllers.Gen1.Status;

public enum ReaderConnectionStatus
{
    Offline       = 0,
    Online        = 1,
    SecureOnline  = 2,
}
