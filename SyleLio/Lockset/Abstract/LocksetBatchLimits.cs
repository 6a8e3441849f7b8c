/*
 * Fixed maximum number of credentials handled in one batch.
 */
namespace ProtectorNet.Lockset.Abstract;

public static class LocksetBatchLimits
{
    public const int CredentialBatchSize = 25;
}
