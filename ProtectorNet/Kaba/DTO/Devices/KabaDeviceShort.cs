/*
 * An access device of a site as the lock vendor's cloud API lists it: its id and name.
 */
namespace ProtectorNet.Kaba.DTO.Devices;

public class KabaDeviceShort
{
    public string Id { get; set; }
    public string Name { get; set; }
}
