/*
 * Backs up and restores PostgreSQL databases on Windows by running pg_dump and pg_restore from an
 * install folder found through the registry or the default path. The host, port and database name
 * are read from an Npgsql connection string and passed as command-line arguments. Before a backup,
 * the database name is looked up in pg_database over a live connection. Each tool's stdout and
 * stderr lines are collected while it runs and logged once it exits.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Npgsql;
using ProtectorNet.Native.Abstract;
using System.Diagnostics;
using ProtectorNet.Lang;
using System.Runtime.InteropServices;
using NpgsqlTypes;
using Microsoft.Win32;
using System.Data;

namespace ProtectorNet.Native.Windows
{
    public class WindowsPostgresBackup : IPostgresBackup, IDatabaseBackupProvider
    {

        private readonly ILogger<WindowsPostgresBackup> _logger;
        public WindowsPostgresBackup(ILogger<WindowsPostgresBackup> logger)
        {
            _logger = logger;
        }
        public string BackupDatabase(Guid tenantId, string connectionString)
        {
            // The dump goes to the temp folder under the tenant id, so backups of the same tenant
            // reuse one path.
            string backupPath = Path.Combine(Path.GetTempPath(), $"{tenantId}.backup");
            var connStrBuilder = new NpgsqlConnectionStringBuilder(connectionString);
            if (false == DatabaseExistsAsync(connectionString))
            {
                throw new ArgumentException(string.Format("Unable to locate {0} database on {1}", connStrBuilder.Database, connStrBuilder.Host));
            }

            List<string> output = new List<string>();
            bool hasError = false;
            using (Process pgDumpProcess = new Process())
            {
                pgDumpProcess.StartInfo = new ProcessStartInfo
                {
                    CreateNoWindow = true,
                    FileName = Path.Combine(GetPostgresBinaryPath(), "pg_dump.exe"),
                    ArgumentList = { "-h", connStrBuilder.Host ?? string.Empty, "-p", connStrBuilder.Port.ToString(), "-Fc", "-f", backupPath, "-d", connStrBuilder.Database ?? string.Empty },
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                };

                // These handlers run on thread-pool threads as lines arrive, so the shared list is
                // locked.
                pgDumpProcess.OutputDataReceived += (sender, e) => { lock (output) output.Add(e.Data); };
                pgDumpProcess.ErrorDataReceived += (sender, e) => { lock (output) { hasError = true; output.Add(e.Data); } };

                _logger.LogDebug("Executing {0} {1}", pgDumpProcess.StartInfo.FileName, string.Join(" ", pgDumpProcess.StartInfo.ArgumentList));
                pgDumpProcess.Start();
                // Reading both redirected streams asynchronously keeps the child from stalling on
                // a full pipe. The parameterless WaitForExit below also waits until both handlers
                // have seen end of stream, so the list is complete before it is logged.
                pgDumpProcess.BeginOutputReadLine();
                pgDumpProcess.BeginErrorReadLine();
                pgDumpProcess.WaitForExit();
                _logger.LogInformation("Ran Postgres Backup");
                _logger.LogInformation("{0}", string.Join("\n", output));
                // Only the exit code decides failure here; lines on stderr alone do not throw.
                if (pgDumpProcess.ExitCode != 0)
                {
                    throw new Exception(string.Format("pg_dump exited with code {0}", pgDumpProcess.ExitCode));
                }
                return backupPath;
            }
        }

        public bool DatabaseExistsAsync(string connectionString)
        {
            var connStrBuilder = new NpgsqlConnectionStringBuilder(connectionString);
            var task = GetDatabases(connectionString);
            // Blocks on the query, so connection or query errors surface wrapped in an
            // AggregateException. Because GetDatabases drops postgres, template0 and template1, a
            // connection string naming one of those returns false.
            if (task.Result.Contains(connStrBuilder.Database)) return true;
            else return false;
        }

        public void RestoreDatabase(string connectionString, string restoreFrom, bool overrideExisting = false)
        {
            var connStrBuilder = new NpgsqlConnectionStringBuilder(connectionString);
           
            _logger.LogInformation("Performing Postgres Database backup of {0}", connStrBuilder.Database);
            List<string> output = new List<string>();
            bool hasError = false;
            using (Process restoreProcess = new Process())
            {
                restoreProcess.StartInfo = new ProcessStartInfo
                {
                    CreateNoWindow = true,
                    FileName = Path.Combine(GetPostgresBinaryPath(), "pg_restore.exe"),
                    ArgumentList = { "-h", connStrBuilder.Host ?? string.Empty, "-p", connStrBuilder.Port.ToString(), "-c", "-d", connStrBuilder.Database ?? string.Empty, "-v", restoreFrom ?? string.Empty },
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                };
                restoreProcess.OutputDataReceived += (sender, e) => { lock (output) output.Add(e.Data); };
                restoreProcess.ErrorDataReceived += (sender, e) => { lock (output) { hasError = true; output.Add(e.Data); } };

                _logger.LogDebug("Executing {0} {1}", restoreProcess.StartInfo.FileName, string.Join(" ", restoreProcess.StartInfo.ArgumentList));
                restoreProcess.Start();
                restoreProcess.BeginOutputReadLine();
                restoreProcess.BeginErrorReadLine();
                restoreProcess.WaitForExit();
                // The collected output is logged after exit and the method returns normally
                // without reading the exit code.
                _logger.LogInformation("{0}", string.Join("\n", output));
            }
        }

        public string GetRestorePath(string connectionString)
        {
            // Returns the temp folder for any connection string, the same folder BackupDatabase
            // writes dumps into.
            return Path.GetTempPath();
        }

        private string GetPostgresBinaryPath()
        {
            using RegistryKey? postgresKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\PostgreSQL\\Installations\\", false);
            if (postgresKey is null)
            {
                if (!Directory.Exists(@"C:\Program Files\PostgreSQL")) throw new Exception("Unable to locate the installation of PostgreSQL.");

                var baseDirs = Directory.GetDirectories(@"C:\Program Files\PostgreSQL");
                if (baseDirs.Count() > 0) return Path.Combine(baseDirs.FirstOrDefault(), "bin");
                throw new Exception("Unable to locate the installation of PostgreSQL.");
            }

            string installationVersion = postgresKey.GetSubKeyNames().First();
            // Appends bin to the Base Directory value of the first installation subkey listed.
            return Path.Combine(postgresKey.OpenSubKey(installationVersion).GetValue("Base Directory").ToString(), "bin");
        }

        private async Task<List<string>> GetDatabases(string connectionString)
        {
            // Server and template databases are filtered out, so only other databases are
            // returned.
            string[] ignore = new[] { "postgres", "template0", "template1" };
            List<string> results = new List<string>();
            using (var dbConnection = new NpgsqlConnection(connectionString))
            {
                await dbConnection.OpenAsync();
                using (var cmd = new NpgsqlCommand("SELECT datname FROM pg_database;", dbConnection))
                {
                    using (var reader = await cmd.ExecuteReaderAsync())
                    {
                        while (await reader.ReadAsync())
                            if (false == ignore.Contains(reader[0].ToString())) results.Add(reader[0].ToString());
                    }
                }
            }

            return results;
        }
    }
}
