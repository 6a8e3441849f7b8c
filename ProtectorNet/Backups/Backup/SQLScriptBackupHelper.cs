/*
 * Backs up and restores SQL Server databases through SQL Server Management Objects, taking the
 * server, database name and credentials from an ADO.NET connection string. The database named by
 * Initial Catalog is the one backed up, checked or restored. Backups go to the server's own backup
 * directory, and restores map the backup's logical files onto existing or default physical paths.
 */
using System;
using System.Data.SqlClient;
using Microsoft.SqlServer.Management.Smo;
using Microsoft.SqlServer.Management.Common;
using System.IO;
using ProtectorNet.Native.Abstract;

namespace ProtectorNet.Backups.Backup
{
    public class SQLScriptBackupHelper : IDatabaseBackupProvider
    {
        public SQLScriptBackupHelper() { }

        /// <summary>
        /// Restores restoreFrom over the Initial Catalog database. A new database gets files under
        /// InstallDataDirectory/DATA named after the catalog, while an existing database keeps the
        /// paths of its first data file and its log file.
        /// </summary>
        public void RestoreDatabase(string connectionString, string restoreFrom, bool overwriteExisting = false)
        {
            var connStringParser = new SqlConnectionStringBuilder();
            connStringParser.ConnectionString = connectionString;

            var server = GetServerInstance(connectionString);

            Restore res = new Restore();
            res.Database = connStringParser.InitialCatalog;
            res.Action = RestoreActionType.Database;
            res.Devices.AddDevice(restoreFrom, DeviceType.File);

            var databaseDataDestinationPath = $"{server.InstallDataDirectory}/DATA/{connStringParser.InitialCatalog}.mdf";
            var databaseLogDestinationPath = $"{server.InstallDataDirectory}/DATA/{connStringParser.InitialCatalog}.ldf";



            if (server.Databases.Contains(connStringParser.InitialCatalog))
            {
                databaseDataDestinationPath = server.Databases[connStringParser.InitialCatalog].FileGroups[0].Files[0].FileName;
                databaseLogDestinationPath = server.Databases[connStringParser.InitialCatalog].LogFiles[0].FileName;
            }

            // ReadFileList lists the logical files inside the backup, with the logical name in
            // column 0. The first row is taken as the data file and the second as the log.
            var fileInfo = res.ReadFileList(server);


            var relocateData = new RelocateFile(fileInfo.Rows[0][0].ToString(), databaseDataDestinationPath);
            var relocateLog = new RelocateFile(fileInfo.Rows[1][0].ToString(), databaseLogDestinationPath);

            res.RelocateFiles.Add(relocateData);
            res.RelocateFiles.Add(relocateLog);

            if (overwriteExisting)
            {
                // Sets REPLACE on the restore, which allows it to overwrite an existing database.
                res.ReplaceDatabase = true;
            }

            res.SqlRestore(server);
        }

        /// <summary>
        /// Returns the server's default backup folder, the same folder BackupDatabase writes into.
        /// </summary>
        public string GetRestorePath(string connectionString) => GetServerInstance(connectionString).BackupDirectory;

        public bool DatabaseExistsAsync(string connectionString)
        {
            var connStringParser = new SqlConnectionStringBuilder();
            connStringParser.ConnectionString = connectionString;

            var server = GetServerInstance(connectionString);

            return server.Databases.Contains(connStringParser.InitialCatalog);
        }

        /// <summary>
        /// Runs a full database backup to "&lt;tenantId&gt;.bak". The name carries no folder, so
        /// SQL Server writes it into its default backup directory; that is why the delete and the
        /// returned path both combine that directory with the name.
        /// </summary>
        public string BackupDatabase(Guid tenantId, string connectionString)
        {
            var backupFileName = tenantId.ToString() + ".bak";
            var connStringParser = new SqlConnectionStringBuilder();
            connStringParser.ConnectionString = connectionString;

            var connection = new ServerConnection(connStringParser.DataSource);
            if (!connStringParser.IntegratedSecurity)
            {
                connection.Authentication = Microsoft.SqlServer.Management.Common.SqlConnectionInfo.AuthenticationMethod.SqlPassword;
                connection.Login = connStringParser.UserID;
                connection.Password = connStringParser.Password;
            }

            var server = new Server(connection);

            var db = server.Databases[connStringParser.InitialCatalog];
            // Thirty minutes as seconds (1800), so long backups are not cut off by a shorter
            // statement timeout.
            server.ConnectionContext.StatementTimeout = (int)TimeSpan.FromMinutes(30).TotalSeconds;
            if (db == null) throw new ArgumentException($"Unable to locate {connStringParser.InitialCatalog} database on {connStringParser.DataSource}");

            var smoBackup = new Microsoft.SqlServer.Management.Smo.Backup();
            // Overwrites any backup sets already on the device instead of appending to them.
            smoBackup.Initialize = true;
            smoBackup.Action = BackupActionType.Database;
            smoBackup.BackupSetDescription = "Protector.Net Database Backup";
            smoBackup.BackupSetName = "Protector.Net Database Backup. " + DateTime.Now.ToString();
            smoBackup.Database = db.Name;

            try
            {
                //If the file exists remove it before backup has a change to cause a fatal error and then die.
                File.Delete(Path.Combine(server.Settings.BackupDirectory, backupFileName));
            }
            catch (Exception)
            {
                //ignore for now if it cannot be deleted we will find out in the backup step
            }


            BackupDeviceItem deviceItem = null;
            deviceItem = new BackupDeviceItem(backupFileName, DeviceType.File);
            smoBackup.Devices.Add(deviceItem);
            smoBackup.Incremental = false;
            smoBackup.LogTruncation = BackupTruncateLogType.Truncate;

            smoBackup.SqlBackup(server);
            // Detaches the device once the backup finishes; if SqlBackup throws, the exception
            // leaves the method before this line runs.
            smoBackup.Devices.Remove(deviceItem);

            return Path.Combine(server.Settings.BackupDirectory, backupFileName);
        }

        /// <summary>
        /// Uses Windows authentication when Integrated Security is set; otherwise the connection
        /// string's user id and password become a SQL login.
        /// </summary>
        private Server GetServerInstance(string connectionString)
        {
            var connStringParser = new SqlConnectionStringBuilder();
            connStringParser.ConnectionString = connectionString;

            var connection = new ServerConnection(connStringParser.DataSource);
            if (!connStringParser.IntegratedSecurity)
            {
                connection.Authentication = Microsoft.SqlServer.Management.Common.SqlConnectionInfo.AuthenticationMethod.SqlPassword;
                connection.Login = connStringParser.UserID;
                connection.Password = connStringParser.Password;
            }

            return new Server(connection);
        }
    }
}
