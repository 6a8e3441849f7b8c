/*
 * Lists four credential actions, numbered explicitly from zero through three.
 */
namespace ProtectorNet.Lockset.Schlage.Common.DTO
{
    public enum EngageCredentialAction
    {
        Add = 0,
        Delete = 1,
        Update = 2,
        UpdateAPG = 3
    }
}
