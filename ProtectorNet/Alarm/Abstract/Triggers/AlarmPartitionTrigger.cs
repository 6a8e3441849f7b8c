/*
 * Partition-level trigger record. It adds the partition's id, name, index, alarm types as one
 * string, and the arming user to the base panel fields.
 */
using ProtectorNet.Alarm.Abstract.Enums;

namespace ProtectorNet.Alarm.Abstract.Triggers
{
    public class AlarmPartitionTrigger : AlarmTriggerBase
    {
        /// <summary>
        /// Leaves TriggerType at its enum default until it is assigned.
        /// </summary>
        public AlarmPartitionTrigger()
        {

        }
        public AlarmPartitionTrigger(AlarmPartitionTriggers type)
        {
            TriggerType = type;
        }
        public AlarmPartitionTriggers TriggerType { get; set; }
        public int AlarmPartitionId { get; set; }
        public string AlarmPartitionName { get; set; }
        public int AlarmPartitionIndex { get; set; }
        public string AlarmTypes { get; set; }
        public string ArmingUser { get; set; }
    }
}
