/*
 * Access-code data passed from the panel side to the web side. Each code carries its length,
 * system index, label, value and a set of per-attribute states, and the manager groups the codes
 * in an array.
 */
using ProtectorNet.Alarm.Abstract.Enums;
using ProtectorNet.Alarm.Abstract.RENBELIXToWebDTOs.Enums;

namespace ProtectorNet.Alarm.Abstract.RENBELIXToWebDTOs
{
    public class RENBELIXAccessCode
    {
        public uint AccessCodeLength { get; set; }
        public uint SystemIndex { get; set; }
        public string Label { get; set; }
        public string Value { get; set; }
        public RENBELIXAccessCodeAttributes Attributes { get; set; }
    }
    /// <summary>
    /// Each attribute is a four-state enum rather than a bool. RENBELIXAlarmExtensions folds these
    /// states into AccessCodeAttributes flags.
    /// </summary>
    public class RENBELIXAccessCodeAttributes
    {
        public uint SystemIndex { get; set; }
        public RENBELIXAccessCodeAttributesDuressCodeState DuressCode { get; set; }
        public RENBELIXAccessCodeAttributesSupervisorState Supervisor { get; set; }
        public RENBELIXAccessCodeAttributesBellSquawkState BellSquawk { get; set; }
        public RENBELIXAccessCodeAttributesOneTimeUseState OneTimeUse { get; set; }
        public RENBELIXAccessCodeAttributesRemoteAccessState RemoteAccessEnabled { get; set; }
        public RENBELIXAccessCodeAttributesCanBypassZoneState CanBypassZone { get; set; }
    }

    public class RENBELIXAccessCodeManager
    {
        public RENBELIXAccessCode[] AccessCodes { get; set; }
    }
}
