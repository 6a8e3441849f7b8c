/*
 * Remote-access state of an access code. Only RemoteAccess_Enabled sets the matching
 * AccessCodeAttributes flag.
 */
namespace ProtectorNet.Alarm.Abstract.RENBELIXToWebDTOs.Enums
{
    public enum RENBELIXAccessCodeAttributesRemoteAccessState
    {
        Not_Available = -1,
        Unknown = 0,
        RemoteAccess_Enabled = 1,
        RemoteAccess_Disabled = 2
    }
}
