/*
 * Recording storage kinds; Local (0) is the only member and the default.
 */
namespace ProtectorNet.Db.VMS
{
    public enum RecordingStorageType
    {
        Local
    }
}
