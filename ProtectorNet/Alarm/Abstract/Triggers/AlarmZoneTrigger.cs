/*
 * Zone-level trigger record. It adds the zone's id, name, index, trigger type and alarm types as
 * text to the base panel fields.
 */
namespace ProtectorNet.Alarm.Abstract.Triggers
{
    public class AlarmZoneTrigger : AlarmTriggerBase
    {
        /// <summary>
        /// Leaves TriggerType at its enum default until it is assigned.
        /// </summary>
        public AlarmZoneTrigger()
        {

        }
        public AlarmZoneTrigger(AlarmZoneTriggers type)
        {
            TriggerType = type;
        }
        public AlarmZoneTriggers TriggerType { get; set; }
        public int AlarmZoneId { get; set; }
        public string AlarmZoneName { get; set; }
        public int AlarmZoneIndex { get; set; }
        public string AlarmTypes { get; set; }
    }
}
