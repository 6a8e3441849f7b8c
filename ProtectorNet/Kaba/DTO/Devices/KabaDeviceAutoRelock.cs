/*
 * A lockset's automatic relock: on or off and its time.
 */
namespace ProtectorNet.Kaba.DTO.Devices;

public class KabaDeviceAutoRelock
{
    public bool AutoRelockEnabled { get; set; }
    public int AutoRelockTime { get; set; }
}
