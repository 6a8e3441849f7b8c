/*
 * Chime setting of a zone, with -1 for not available and 0 for unknown.
 */
namespace ProtectorNet.Alarm.Abstract.RENBELIXToWebDTOs.Enums
{
    public enum RENBELIXZoneAttributesChimeFunctionState
    {
        Not_Available = -1,
        Unknown = 0,
        ChimeFunction_Enabled = 1,
        ChimeFunction_Disabled = 2
    }
}
