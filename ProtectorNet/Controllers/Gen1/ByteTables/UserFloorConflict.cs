/*
 * Plain record of a credential's site code and card number, with a floor index and a user
 * time-zone index.
 */
namespace ProtectorNet.Controllers.Gen1.ByteTables
{
    public class UserFloorConflict
    {
        public int SiteCode { get; set; }
        public long CardNumber { get; set; }
        public int FloorIndex { get; set; }
        public int UserTimeZoneIndex { get; set; }
    }
}
