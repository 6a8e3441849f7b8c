/*
 * Credential sync states in implicit order, so a default value is Unknown (0).
 */
namespace ProtectorNet.Db
{
    public enum EvoSaffireCredentialSyncState
    {
        Unknown,
        Pending,
        Synced,
        Failed
    }
}
