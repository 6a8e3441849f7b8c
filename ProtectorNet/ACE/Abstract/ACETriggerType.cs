/*
 * Kinds of trigger source. Timer is pinned at 1 and the rest count up from it, so Door is 2 and
 * Intercom 18, and 0 has no name.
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
        AlarmZone,
        CameraIntegrator,
        Camera,
        Web,
        Alert,
        AlarmServer,
        Intercom
    }
}
