/*
 * Trigger kinds, numbered from 1, so the default value 0 matches no member.
 */
namespace ProtectorNet.ACE.Abstract
{
    public enum ACETriggerType
    {
        Timer = 1,
        Door,
        Reader,
        Floor,
        Input,
        Output,
        Panel,
        UserDb,
        Login,
        AlarmPanel,
        AlarmPartition,
        AlarmZone
    }
}
