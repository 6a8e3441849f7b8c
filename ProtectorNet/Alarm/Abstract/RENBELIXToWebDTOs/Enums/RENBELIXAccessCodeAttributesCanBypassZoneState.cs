/*
 * Zone-bypass permission of an access code. Only CanBypassZone_Enabled sets the matching
 * AccessCodeAttributes flag.
 */
namespace ProtectorNet.Alarm.Abstract.RENBELIXToWebDTOs.Enums
{
    public enum RENBELIXAccessCodeAttributesCanBypassZoneState
    {
        Not_Available = -1,
        Unknown = 0,
        CanBypassZone_Enabled = 1,
        CanBypassZone_Disabled = 2
    }
}
