/*
 * Declares the contract for checking, backing up and restoring a database that is identified by
 * its connection string.
 */
using System;

namespace ProtectorNet.Native.Abstract
{
    public interface IDatabaseBackupProvider
    {
        void RestoreDatabase(string connectionString, string restoreFrom, bool overrideExisting = false);
        string GetRestorePath(string connectionString);
        bool DatabaseExistsAsync(string connectionString);
        string BackupDatabase(Guid tenantId, string connectionString);
    }
}
