/*
 * An access device (lockset) as the lock vendor's cloud API returns it.
 */
namespace ProtectorNet.Kaba.DTO.Devices;

public class KabaDevice
{
}
