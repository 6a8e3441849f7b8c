/*
 * One zone passed to the web side, carrying its system index, label, attribute states and bypass
 * state.
 */
using ProtectorNet.Alarm.Abstract.Enums;
using ProtectorNet.Alarm.Abstract.RENBELIXToWebDTOs.Enums;

namespace ProtectorNet.Alarm.Abstract.RENBELIXToWebDTOs
{
    public class RENBELIXAlarmZone
    {
        public uint SystemIndex { get; set; }
        public string Label { get; set; }
        public RENBELIXZoneAttributes Attributes { get; set; }

        public RENBELIXZoneBypassState BypassState { get; set; }
    }
}
