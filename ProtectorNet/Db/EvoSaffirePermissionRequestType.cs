/*
 * Whether a permission request is Assign (0) or Remove (1).
 */
namespace ProtectorNet.Db
{
    public enum EvoSaffirePermissionRequestType
    {
        Assign,
        Remove
    }
}
