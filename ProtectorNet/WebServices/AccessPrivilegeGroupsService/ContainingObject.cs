/*
 * Plain data carriers with no behaviour. FloorInfo describes a floor with its parent panel, floor
 * number and elevator, and ReaderInfo describes a reader with its parent panel and door.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.MultiTenant.Abstract;

namespace ProtectorNet.WebServices.AccessPrivilegeGroupsService
{
    public class FloorInfo
    {
      
        public string Name { get; set; }
        public int Id { get; set; }
        public int ParentPanelId { get; set; }
        public string ParentName { get; set; }
        public int FloorNumber { get; set; }
        public int ElevatorId { get; set; }
    }

    public class ReaderInfo 
    {
       
        public string Name { get; set; }
        public int Id { get; set; } 
        public int  ParentPanelId { get; set; }
        public string ParentName { get; set; }
        public int DoorId { get; set; }
    }
}
