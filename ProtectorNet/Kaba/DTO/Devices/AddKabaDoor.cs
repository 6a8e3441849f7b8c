/*
 * The request that makes one of the site's access devices a door: the device id, the door's name and
 * description, and the partition and site it goes to.
 */
namespace ProtectorNet.Kaba.DTO.Devices;

public class AddKabaDoor
{
    public string DeviceId { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public int PartitionId { get; set; }
    public int SiteId { get; set; }
}
