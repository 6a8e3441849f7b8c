/*
 * A device's status as the device server's event feed reports it.
 */
namespace ProtectorNet.Biometrics.Suprema.DTOs.Events
{
    public enum DeviceStatus
    {
        Online,
        Offline,
        SyncError,
    }
}
