/*
 * Lists the credential changes, with fixed values from 0 to 3.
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
