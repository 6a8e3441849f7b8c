/*
 * Metadata kinds from a camera: Object (0) or Face (1).
 */
namespace ProtectorNet.Db.VMS
{
    public enum CameraMetadataType
    {
        Object,
        Face
    }
}
