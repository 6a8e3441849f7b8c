/*
 * Whether a zone is bypassed, with -1 for not available and 0 for unknown.
 */
namespace ProtectorNet.Alarm.Abstract.RENBELIXToWebDTOs.Enums
{
    public enum RENBELIXZoneBypassState
    {
        Not_Available = -1,
        Unknown = 0,
        Not_Bypassed = 1,
        Bypassed = 2
    }
}
