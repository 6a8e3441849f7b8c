/*
 * Backs up and restores one SQL Server database through SMO. Each call opens a Server object for
 * the DataSource of the given connection string and acts on its InitialCatalog. BackupDatabase
 * writes a full backup named after the tenant id into the server's backup directory and returns
 * that path. RestoreDatabase reads a backup file and restores it into the catalog, moving its
 * files to chosen paths. The methods share no state, so they can be called in any order.
 */
using System.Data;
using System.Data.SqlClient;
using Microsoft.Extensions.Logging;
using ProtectorNet.Native.Abstract;
using Microsoft.SqlServer.Management.Smo;
using Microsoft.SqlServer.Management.Common;

namespace App.SystemManager.Backup
{
    public class SQLScriptBackupHelper : IDatabaseBackupProvider {
        /// <summary>
        /// Only DataSource and InitialCatalog are read from the connection string; its other
        /// settings, such as credentials, are not passed to the Server.
        /// </summary>
        public void RestoreDatabase(string connectionString, string restoreFrom, bool overwriteExisting = false)
        {
            SqlConnectionStringBuilder connStringBuilder = new SqlConnectionStringBuilder { ConnectionString = connectionString };
            Server sqlServer = new Server(connStringBuilder.DataSource);
            

            Restore restore = new Restore();
            restore.Database = connStringBuilder.InitialCatalog;
            restore.Action = RestoreActionType.Database;
            restore.Devices.AddDevice(restoreFrom, DeviceType.File);

            // For a new database the paths default to the server's install data folder, e.g.
            // catalog Tenant1 gives .../DATA/Tenant1.mdf and .../DATA/Tenant1.ldf. When the
            // catalog already exists, its first data file and first log file are reused, so the
            // restore lands on the current files.
            string dataFile = $"{sqlServer.InstallDataDirectory}/DATA/{connStringBuilder.InitialCatalog}.mdf";
            string logFile = $"{sqlServer.InstallDataDirectory}/DATA/{connStringBuilder.InitialCatalog}.ldf";
            if (sqlServer.Databases.Contains(connStringBuilder.InitialCatalog))
            {
                 dataFile = sqlServer.Databases[connStringBuilder.InitialCatalog].FileGroups[0].Files[0].FileName;
                 logFile = sqlServer.Databases[connStringBuilder.InitialCatalog].LogFiles[0].FileName;

            }

            // Column 0 of each file-list row holds a logical file name; the first row is taken as
            // the data file and the second as the log file.
            DataTable dbFileList = restore.ReadFileList(sqlServer);
           
            RelocateFile rdata = new RelocateFile(dbFileList.Rows[0][0].ToString(), dataFile);
            RelocateFile rlog = new RelocateFile(dbFileList.Rows[1][0].ToString(), logFile);

            restore.RelocateFiles.Add(rdata);
            restore.RelocateFiles.Add(rlog);
            // Without overwriteExisting, ReplaceDatabase stays at its default of false.
            if (overwriteExisting)
            {
                restore.ReplaceDatabase = true;
            }
            restore.SqlRestore(sqlServer);
        }

        public string GetRestorePath(string connectionString) => GetServerInstance(connectionString).BackupDirectory;

        /// <summary>
        /// Synchronous check that the server named by DataSource has a database called
        /// InitialCatalog.
        /// </summary>
        public bool DatabaseExistsAsync(string connectionString)
        {
            SqlConnectionStringBuilder connStringBuilder = new SqlConnectionStringBuilder { ConnectionString = connectionString };
            Server sqlServer = new Server(connStringBuilder.DataSource);
            return sqlServer.Databases.Contains(connStringBuilder.InitialCatalog);
        }

        /// <summary>
        /// The file is named after the tenant, e.g. a tenant Guid g gives g.bak.
        /// </summary>
        public string BackupDatabase(Guid tenantId, string connectionString) {
            string fileName = tenantId + ".bak";
            SqlConnectionStringBuilder connStringBuilder = new SqlConnectionStringBuilder { ConnectionString = connectionString };
            Server sqlServer = new Server(connStringBuilder.DataSource);
            Database database = sqlServer.Databases[connStringBuilder.InitialCatalog];
            // The timeout is in seconds, so 30 minutes gives 1800.
            sqlServer.ConnectionContext.StatementTimeout = (int) TimeSpan.FromMinutes(30).TotalSeconds;
            

            // A catalog the server doesn't have ends the call here with an ArgumentException,
            // before any file is touched.
            if (database == null) throw new ArgumentException(
                $"Unable to locate {connStringBuilder.InitialCatalog} database on {connStringBuilder.DataSource}");
            
            Microsoft.SqlServer.Management.Smo.Backup backup = new Microsoft.SqlServer.Management.Smo.Backup();
            // Initialize overwrites any backup sets already on the device, so the file holds only
            // this backup.
            backup.Initialize = true;
            backup.Action = BackupActionType.Database;
            backup.BackupSetDescription = "Protector.Net Database Backup";
            backup.BackupSetName = "Protector.Net Database Backup. " + DateTime.Now;
            backup.Database = database.Name;
            try
            {
                // Any old file at the returned path is removed first; an error, such as the file
                // being missing, is swallowed so the backup still runs.
                File.Delete(Path.Combine(sqlServer.Settings.BackupDirectory,fileName));
            }
            catch (Exception)
            {
            }
            BackupDeviceItem deviceItem = null;
            // The device takes the bare file name, while the returned path joins that name to
            // Settings.BackupDirectory.
            deviceItem = new BackupDeviceItem(fileName, DeviceType.File);
            backup.Devices.Add(deviceItem);
            backup.Incremental = false;
            backup.LogTruncation = BackupTruncateLogType.Truncate;
            backup.SqlBackup(sqlServer);
            backup.Devices.Remove(deviceItem);
            return Path.Combine(sqlServer.Settings.BackupDirectory,fileName);
        }

        /// <summary>
        /// Builds an SMO Server from the connection string's DataSource alone.
        /// </summary>
        private Server GetServerInstance(string connectionString)
        {
            SqlConnectionStringBuilder connStringBuilder = new SqlConnectionStringBuilder { ConnectionString = connectionString };

            return new Server(connStringBuilder.DataSource);
        }
    }
}
