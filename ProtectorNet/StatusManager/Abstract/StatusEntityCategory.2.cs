/*
 * Lists the kinds of status entity. StatusMetadataCache matches entity class names, minus a
 * twelve-character suffix, against these member names.
 */
namespace ProtectorNet.StatusManager.Abstract
{
    public enum StatusEntityCategory
    {
        Partition,
        Site,
        Panel,
        Door,
        Reader,
        Input,
        Output,
        Elevator,
        Floor,
        CameraIntegrator,
        Camera,
        AlarmPanel,
        AlarmPartition,
        AlarmZone
    }
}
