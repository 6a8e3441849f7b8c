/*
 * Supervisor state of an access code. Only Supervisor_Enabled sets the matching
 * AccessCodeAttributes flag.
 */
namespace ProtectorNet.Alarm.Abstract.RENBELIXToWebDTOs.Enums
{
    public enum RENBELIXAccessCodeAttributesSupervisorState
    {
        Not_Available = -1,
        Unknown = 0,
        Supervisor_Enabled = 1,
        Supervisor_Disabled = 2
    }
}
