/*
 * Panel-side zone trigger: zone index, trigger type held in Status, and the alarm sources as an
 * array.
 */
using ProtectorNet.Alarm.Abstract.Enums;
using ProtectorNet.Alarm.Abstract.Triggers;

namespace ProtectorNet.Alarm.Abstract.RENBELIXToWebDTOs
{
    public class TriggerZone
    {
        public int ZoneIndex { get; set; }
        public AlarmZoneTriggers Status { get; set; }
        public AlarmSource[] Sources { get; set; }
    }
}
