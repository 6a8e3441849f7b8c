/*
 * Implements ICameraDeviceReturn with plain auto-properties for device type, id, camera count and
 * time zone.
 */
namespace ProtectorNet.Database.SQL;

public class CameraDeviceReturn : ICameraDeviceReturn
{
    public string? DeviceType { get; set; }
    public int DeviceId { get; set; }
    public int CameraCount { get; set; }
    public string? TimeZone { get; set; }
}
