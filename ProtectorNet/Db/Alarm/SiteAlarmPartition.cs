/*
 * AlarmPartition subtype that also carries a site's id and name.
 */
namespace ProtectorNet.Db.Alarm
{
    public class SiteAlarmPartition : AlarmPartition
    {
        public int SiteId { get; set; }
        public string SiteName { get; set; }
    }
}
