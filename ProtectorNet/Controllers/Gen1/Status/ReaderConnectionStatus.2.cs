/*
 * Reader link states; Offline is 0, so an unset value reads Offline.
 */
namespace ProtectorNet.Controllers.Gen1.Status;

public enum ReaderConnectionStatus
{
    Offline,
    Online,
    SecureOnline
}
