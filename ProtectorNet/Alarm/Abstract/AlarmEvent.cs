/*
 * Holds one timestamped state change from an alarm panel. The nullable partition and zone ids
 * narrow it further.
 */
namespace ProtectorNet.Alarm.Abstract
{
    public class AlarmEvent
    {
        public DateTime UTCTime { get; set; }
        public string StateId { get; set; }
        public string StateVal { get; set; }

        public int AlarmPanelId { get; set; }
        public int? AlarmPartitionId { get; set; }
        public int? AlarmZoneId { get; set; }
    }
}
