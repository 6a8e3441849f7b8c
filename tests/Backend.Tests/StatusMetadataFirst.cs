using System.Runtime.CompilerServices;
using ProtectorNet.StatusManager.Abstract;

namespace Backend.Tests
{
    /// <summary>
    /// The status metadata cache scans the loaded assemblies once, when the program's status tracker
    /// is made at its start. The tests share one process: the cache is loaded here first, as the
    /// program does, before a test loads an assembly whose types cannot all be read on this machine
    /// (System.Data.SqlClient's, through the backups) or two trackers load it at once.
    /// </summary>
    internal static class StatusMetadataFirst
    {
        [ModuleInitializer]
        internal static void Load() => StatusMetadataCache.Load();
    }
}
