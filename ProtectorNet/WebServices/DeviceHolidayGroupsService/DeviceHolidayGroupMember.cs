/*
 * One input or output row from the members endpoint, with Type set to "Input" or "Output".
 */
namespace ProtectorNet.WebServices.DeviceHolidayGroupsService
{
    public class DeviceHolidayGroupMember
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string Parent { get; set; }
        public int ParentId { get; set; }
    }
}
