/*
 * One-time-use state of an access code. Only OneTimeUse_Enabled sets the matching
 * AccessCodeAttributes flag.
 */
namespace ProtectorNet.Alarm.Abstract.RENBELIXToWebDTOs.Enums
{
    public enum RENBELIXAccessCodeAttributesOneTimeUseState
    {
        Not_Available = -1,
        Unknown = 0,
        OneTimeUse_Enabled = 1,
        OneTimeUse_Disabled = 2
    }
}
