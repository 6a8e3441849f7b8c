/*
 * Plain data holder for a device's index, name and id with its panel's id, MAC address, type and
 * partition; it has no behavior.
 */
namespace ProtectorNet.ACE.Abstract
{
    public class DeviceAssociationInfo
    {
        public int DeviceIndex { get; set; }
        public string DeviceName { get; set; }
        public int DeviceId { get; set; }
        public int PanelId { get; set; }
        public string PanelMacAddress { get; set; }
        public int PartitionId { get; set; }
        public string PanelType { get; set; }
    }
}
