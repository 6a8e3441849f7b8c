/*
 * A lockset's settings as the lock vendor's cloud API takes them: IANA time zone, key code, one-touch
 * relock, volume and automatic relock.
 */
namespace ProtectorNet.Kaba.DTO.Devices;

public class KabaDeviceConfigurationAttributes
{
    public string TimeZone { get; set; }
    public bool KeyCodeEnabled { get; set; }
    public bool OneTouchRelock { get; set; }
    public string Volume { get; set; }
    public KabaDeviceAutoRelock AutoRelock { get; set; }
}
