/*
 * The access devices of a site as the lock vendor's cloud API returns them.
 */
namespace ProtectorNet.Kaba.DTO.Devices;

public class KabaDeviceList
{
    public List<KabaDeviceShort> Devices { get; set; } = new();
}
