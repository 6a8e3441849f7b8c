/*
 * A device's new configuration as the lock vendor's cloud API takes it.
 */
namespace ProtectorNet.Kaba.DTO.Devices;

public class KabaDeviceConfigurationUpdate
{
}
