/*
 * The two lockset sync modes, stored as strings equal to their constant names.
 */
namespace ProtectorNet.Db.LocksetIntegations
{
    public static class LocksetSyncModes
    {
        public const string FullConfigure = "FullConfigure"; // full initial configure flow
        public const string Incremental   = "Incremental";   // FIFO-driven queue change sync
    }
}
