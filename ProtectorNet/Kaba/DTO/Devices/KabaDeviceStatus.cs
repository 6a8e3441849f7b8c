/*
 * A lockset's status as the lock vendor's cloud API reports it: connected (unknown when absent), Wi-Fi
 * signal level and battery voltage as text.
 */
namespace ProtectorNet.Kaba.DTO.Devices;

public class KabaDeviceStatus
{
    public bool? Connected { get; set; }
    public int? WifiRssiLevel { get; set; }
    public string BatteryLevel { get; set; }
}
