/*
 * Join row linking one room to one access privilege group.
 */
namespace ProtectorNet.Db.Visitor
{
    public class RoomAPG
    {
        public int RoomId { get; set; }
        public Room? Room { get; set; }

        public int AccessPrivilegeId { get; set; }
        public AccessPrivilegeGroup AccessPrivilege { get; set; }
    }
}
