/*
 * Panel-side partition trigger: partition index, trigger type, user name, and the alarm sources
 * listed as an array.
 */
using ProtectorNet.Alarm.Abstract.Enums;
using ProtectorNet.Alarm.Abstract.Triggers;

namespace ProtectorNet.Alarm.Abstract.RENBELIXToWebDTOs
{
    public class PartitionTrigger
    {
        public string User { get; set; }
        public AlarmSource[] AlarmTypes { get; set; }
        public AlarmPartitionTriggers TriggerType { get; set; }

        public int AlarmPartitionIndex { get; set; }
    }
}
