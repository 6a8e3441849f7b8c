/*
 * An Evo door as the web API answers it: its name, lock settings, inside reader, partition and camera.
 */
namespace ProtectorNet.Kaba.DTO.Response;

public class KabaDoorDTO
{
    public int Id { get; set; }
    public string Name { get; set; }
    public int AutoRelockTime { get; set; }
    public bool AutoRelockEnabled { get; set; }
    public bool OneTouchRelock { get; set; }
    public bool KeyCodeEnabled { get; set; }
    public string Volume { get; set; }
    public int? ReaderId { get; set; }
    public int PartitionId { get; set; }
    public int? CameraIntegratorId { get; set; }
}
