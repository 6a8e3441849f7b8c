/*
 * Join entity pairing an alarm partition with an alarm zone, each side held as an id plus
 * navigation.
 */
namespace ProtectorNet.Db.Alarm
{
    public class PartitionZone
    {
        #region Relational
        //
        // MANY-TO-MANY
        //
        public int AlarmPartitionId { get; set; }
        public virtual AlarmPartition? AlarmPartition { get; set; }
        public int AlarmZoneId { get; set; }
        public virtual AlarmZone? AlarmZone { get; set; }
        #endregion
    }
}
