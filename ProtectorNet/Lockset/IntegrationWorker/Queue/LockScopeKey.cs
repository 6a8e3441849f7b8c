/*
 * Builds the per-lock queue scope key, for example integration X and lock 12 give X:12.
 */
using ProtectorNet.Lockset.Abstract;

namespace ProtectorNet.Lockset.IntegrationWorker.Queue;

public static class LockScopeKey
{
    /// <summary>Format: &lt;IntegrationKey&gt;:&lt;ExternalLockId&gt;</summary>
    public static string ForLock(IntegrationKey integrationKey, ExternalRef lockExternalId)
        => $"{integrationKey.Value}:{lockExternalId.Value}";
}
