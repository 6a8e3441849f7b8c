/*
 * Join entity linking one AlarmPartition to one AlarmAccessCode, each side held as an id plus its
 * navigation.
 */
namespace ProtectorNet.Db.Alarm
{
    public class PartitionAccessCode
    {
        public int AlarmPartitionId { get; set; }
        public virtual AlarmPartition AlarmPartition { get; set; }
        public int AlarmAccessCodeId { get; set; }
        public virtual AlarmAccessCode AlarmAccessCode { get; set; }
    }
}
