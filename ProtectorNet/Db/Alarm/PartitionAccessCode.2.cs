/*
 * Join entity linking one alarm partition to one alarm access code, storing each side's id next to
 * its navigation property.
 */
namespace ProtectorNet.Db.Alarm
{
    public class PartitionAccessCode
    {
        #region Relational
        //
        // MANY-TO-MANY
        //
        public int AlarmPartitionId { get; set; }
        public virtual AlarmPartition? AlarmPartition { get; set; }

        //
        // ONE-TO-MANY
        //
        public int AlarmAccessCodeId { get; set; }
        public virtual AlarmAccessCode? AlarmAccessCode { get; set; }
        #endregion
    }

}
