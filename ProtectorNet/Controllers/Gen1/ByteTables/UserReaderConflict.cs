/*
 * Plain record of a credential's site code and card number, with a reader index and a user
 * time-zone index.
 */
namespace ProtectorNet.Controllers.Gen1.ByteTables
{
    public class UserReaderConflict
    {
        public int SiteCode { get; set; }
        public long CardNumber { get; set; }
        public int ReaderIndex { get; set; }
        public int UserTimeZoneIndex { get; set; }
    }
}
