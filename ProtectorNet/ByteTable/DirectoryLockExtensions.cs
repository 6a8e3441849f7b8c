/*
 * An exclusive lock on a folder through a lock file in it (opened with no sharing, removed when
 * the lock is released), so that processes and tasks working on the same stored tables take
 * turns. The lock's SyncObject is a working folder beside the lock file, named after it, which
 * LoadTempDirectory fills while the lock is held.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading.Tasks;

namespace ProtectorNet.ByteTable
{
    public static class DirectoryLockExtensions
    {
        private static readonly ConcurrentDictionary<string, DirectoryLock> _held = new ConcurrentDictionary<string, DirectoryLock>();

        /// <summary>
        /// Waits (polling every 100 ms, at most 60 s) until the lock file can be opened alone.
        /// </summary>
        public static async Task<DirectoryLock> LockFile(this DirectoryInfo dir, string lockFileName)
        {
            var path = Path.Combine(dir.FullName, lockFileName);
            var until = DateTime.UtcNow.AddSeconds(60);
            while (true)
            {
                try
                {
                    var stream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None, 1, FileOptions.DeleteOnClose);
                    var session = new DirectoryLock(dir, stream, new DirectoryInfo(path + ".tmp"));
                    _held[dir.FullName] = session;
                    return session;
                }
                catch (IOException) when (DateTime.UtcNow < until)
                {
                    await Task.Delay(100);
                }
            }
        }

        /// <summary>
        /// The lock this process holds on the folder, or null.
        /// </summary>
        public static DirectoryLock HeldLock(DirectoryInfo dir) => _held.TryGetValue(dir.FullName, out var session) ? session : null;

        internal static void Release(DirectoryLock session) => _held.TryRemove(new System.Collections.Generic.KeyValuePair<string, DirectoryLock>(session.Directory.FullName, session));
    }
}
