/*
 * The sync modes of a lockset job item (LocksetIntegrationJobItem.SyncMode).
 */
namespace ProtectorNet.Lockset.Abstract.Models;

public static class LocksetJobSyncMode
{
    public const string Incremental = "Incremental";
    public const string FullConfigure = "FullConfigure";
}
