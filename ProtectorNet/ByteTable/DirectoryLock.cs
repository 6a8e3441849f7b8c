/*
 * A lock taken by DirectoryLockExtensions.LockFile: disposing it releases the lock file. SyncObject
 * is the lock's working folder.
 */
using System;
using System.IO;

namespace ProtectorNet.ByteTable
{
    public class DirectoryLock : IDisposable
    {
        private readonly FileStream _lockFile;

        internal DirectoryLock(DirectoryInfo directory, FileStream lockFile, DirectoryInfo syncObject)
        {
            Directory = directory;
            _lockFile = lockFile;
            SyncObject = syncObject;
        }

        public DirectoryInfo Directory { get; }

        public DirectoryInfo SyncObject { get; }

        public void Dispose()
        {
            DirectoryLockExtensions.Release(this);
            _lockFile.Dispose();
        }
    }
}
