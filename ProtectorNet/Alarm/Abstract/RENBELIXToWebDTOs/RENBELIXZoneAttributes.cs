/*
 * Per-zone settings passed to the web side. Each setting is a four-state enum: not available,
 * unknown, enabled or disabled.
 */
using ProtectorNet.Alarm.Abstract.RENBELIXToWebDTOs.Enums;

namespace ProtectorNet.Alarm.Abstract.RENBELIXToWebDTOs
{
    public class RENBELIXZoneAttributes
    {
        public uint SystemIndex { get; set; }
        public RENBELIXZoneAttributesBypassEnableState BypassEnable { get; set; }
        public RENBELIXZoneAttributesChimeFunctionState ChimeFunction { get; set; }
    }
}
