/*
 * Bell-squawk state of an access code. Only BellSquawk_Enabled sets the matching
 * AccessCodeAttributes flag.
 */
namespace ProtectorNet.Alarm.Abstract.RENBELIXToWebDTOs.Enums
{
    public enum RENBELIXAccessCodeAttributesBellSquawkState
    {
        Not_Available = -1,
        Unknown = 0,
        BellSquawk_Enabled = 1,
        BellSquawk_Disabled = 2
    }
}
