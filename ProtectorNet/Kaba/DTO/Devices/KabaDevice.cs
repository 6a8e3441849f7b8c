/*
 * An access device (lockset) as the lock vendor's cloud API returns it: its id, name and status.
 */
namespace ProtectorNet.Kaba.DTO.Devices;

public class KabaDevice
{
    public string Id { get; set; }
    public string Name { get; set; }
    public KabaDeviceStatus Status { get; set; }
}
