/*
 * Converts the per-attribute states of an access code into one AccessCodeAttributes flag value.
 */
using ProtectorNet.Alarm.Abstract.Enums;
using ProtectorNet.Alarm.Abstract.RENBELIXToWebDTOs.Enums;

namespace ProtectorNet.Alarm.Abstract.RENBELIXToWebDTOs
{
    public static class RENBELIXAlarmExtensions
    {

        /// <summary>
        /// Starts with no flags and ORs in a flag only for an *_Enabled state. Disabled, Unknown
        /// and Not_Available all leave the bit clear. Example: with duress and bell squawk enabled
        /// and the rest disabled, the result is 1 | 4 = 5. A null argument throws on the first
        /// property read.
        /// </summary>
        public static AccessCodeAttributes ToAccessCodeAttributesEnum(this RENBELIXAccessCodeAttributes val)
        {
            AccessCodeAttributes att = 0;

            if (val.DuressCode == RENBELIXAccessCodeAttributesDuressCodeState.DuressCode_Enabled) att |= AccessCodeAttributes.DuressCode;
            if (val.Supervisor == RENBELIXAccessCodeAttributesSupervisorState.Supervisor_Enabled) att |= AccessCodeAttributes.Supervisor;
            if (val.BellSquawk == RENBELIXAccessCodeAttributesBellSquawkState.BellSquawk_Enabled) att |= AccessCodeAttributes.BellSquawk;
            if (val.OneTimeUse == RENBELIXAccessCodeAttributesOneTimeUseState.OneTimeUse_Enabled) att |= AccessCodeAttributes.OneTimeUse;
            if (val.RemoteAccessEnabled == RENBELIXAccessCodeAttributesRemoteAccessState.RemoteAccess_Enabled) att |= AccessCodeAttributes.RemoteAccessEnabled;
            if (val.CanBypassZone == RENBELIXAccessCodeAttributesCanBypassZoneState.CanBypassZone_Enabled) att |= AccessCodeAttributes.CanBypassZone;

            return att;
        }
    }
}
