/*
 * Duress state of an access code. Only DuressCode_Enabled sets the matching AccessCodeAttributes
 * flag.
 */
namespace ProtectorNet.Alarm.Abstract.RENBELIXToWebDTOs.Enums
{
    public enum RENBELIXAccessCodeAttributesDuressCodeState
    {
        Not_Available = -1,
        Unknown = 0,
        DuressCode_Enabled = 1,
        DuressCode_Disabled = 2
    }
}
