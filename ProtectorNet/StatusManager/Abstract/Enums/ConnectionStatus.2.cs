/*
 * Lists connection states with explicit numeric values; Offline is zero and the default.
 */
namespace ProtectorNet.StatusManager.Abstract.Enums
{
    public enum ConnectionStatus
    {
        Offline = 0,
        Online = 1,
        FirmwareUpdate = 2,
        SecureOnline = 3
    }
}
