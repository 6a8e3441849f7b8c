/*
 * Create request: the same name and description are used for a new group in every listed
 * partition.
 */
using ProtectorNet.Db;
using System.Text.Json.Serialization;

namespace ProtectorNet.WebServices.DeviceHolidayGroupsService
{
    public class AddDeviceHolidayGroup
    {
        public int[] PartitionIds { get; set; }
        public string Name { get; set; }
        public string? Description { get; set; }
    }
}
