/*
 * Bypass-enable setting of a zone, with -1 for not available and 0 for unknown.
 */
namespace ProtectorNet.Alarm.Abstract.RENBELIXToWebDTOs.Enums
{
    public enum RENBELIXZoneAttributesBypassEnableState
    {
        Not_Available = -1,
        Unknown = 0,
        BypassEnable_Enabled = 1,
        BypassEnable_Disabled = 2
    }
}
