/*
 * One partition passed to the web side, with its index, label, zones and access codes.
 */
using ProtectorNet.Alarm.Abstract.Enums;

namespace ProtectorNet.Alarm.Abstract.RENBELIXToWebDTOs
{
    public class RENBELIXAlarmPartition
    {
        public uint SystemIndex { get; set; }
        public RENBELIXZoneManager ZoneManager { get; set; }
        public RENBELIXAccessCodeManager AccessCodeManager { get; set; }
        public string Label { get; set; }
    }
}
