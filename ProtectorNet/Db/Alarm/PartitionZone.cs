/*
 * Join entity pairing one AlarmPartition with one AlarmZone; these are the rows behind
 * AlarmZone.PartitionZones.
 */
namespace ProtectorNet.Db.Alarm
{
    public class PartitionZone
    {
        public int AlarmPartitionId { get; set; }
        public virtual AlarmPartition AlarmPartition { get; set; }

        public int AlarmZoneId { get; set; }
        public virtual AlarmZone AlarmZone { get; set; }
    }
}
