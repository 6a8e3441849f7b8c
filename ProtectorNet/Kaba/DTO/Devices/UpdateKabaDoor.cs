/*
 * The settings of an Evo door that an administrator may change: its name and the lock settings sent
 * to the device (relock time in seconds, 5 to 60).
 */
namespace ProtectorNet.Kaba.DTO.Devices;

public class UpdateKabaDoor
{
    public string Name { get; set; }
    public int AutoRelockTime { get; set; }
    public bool AutoRelockEnabled { get; set; }
    public bool KeyCodeEnabled { get; set; }
    public string Volume { get; set; }
    public bool OneTouchRelock { get; set; }
}
