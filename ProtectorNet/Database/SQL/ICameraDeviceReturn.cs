/*
 * Contract for a device's type, id, camera count and time zone.
 */
namespace ProtectorNet.Database.SQL;

public interface ICameraDeviceReturn
{
    int CameraCount { get; set; }
    int DeviceId { get; set; }
    string? DeviceType { get; set; }
    string? TimeZone { get; set; }
}
