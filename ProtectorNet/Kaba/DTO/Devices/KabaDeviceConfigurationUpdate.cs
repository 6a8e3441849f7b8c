/*
 * A device's new name and configuration as the lock vendor's cloud API takes it.
 */
namespace ProtectorNet.Kaba.DTO.Devices;

public class KabaDeviceConfigurationUpdate
{
    public string Name { get; set; }
    public KabaDeviceConfigurationAttributes Configuration { get; set; }
}
