/*
 * Backs up and restores PostgreSQL databases by running pg_dump and pg_restore, and checks that a
 * database exists by querying pg_database over Npgsql. BackupDatabase first calls
 * DatabaseExistsAsync, which waits synchronously on the async GetDatabases. Dumps go to the system
 * temp directory as "<tenantId>.backup", and GetRestorePath points to that same directory. Only
 * the database name from the connection string reaches the command-line tools, so they connect
 * with their own default host and credentials.
 */
using System.Diagnostics;
using Npgsql;
using ProtectorNet.Native.Abstract;
using Microsoft.Extensions.Logging;

namespace ProtectorNet.Native.Linux;

public class LinuxPostgresBackup : IPostgresBackup, IDatabaseBackupProvider
{
    private readonly ILogger<LinuxPostgresBackup> _logger;

    public LinuxPostgresBackup(ILogger<LinuxPostgresBackup> logger)
    {
        _logger = logger;
    }
    public string BackupDatabase(Guid tenantId, string connectionString)
    {
        var backupPath = Path.Combine(Path.GetTempPath(), $"{tenantId}.backup");
        var connection = new NpgsqlConnectionStringBuilder(connectionString);
        if (!DatabaseExistsAsync(connectionString))
        {
            throw new ArgumentException($"Unable to locate {connection.Database} database on {connection.Host}");
        }
        
        _logger.LogInformation("Dumping Postgres database {0} to {1}", connection.Database, backupPath);
        
        try
        {
            using var process = new Process();
            process.StartInfo = new ProcessStartInfo
            {
                CreateNoWindow = true,
                FileName = "/usr/bin/pg_dump",
            };
            // -Fc writes the custom archive format that pg_restore reads, -b includes large
            // objects and -v logs progress.
            process.StartInfo.ArgumentList.Add("-Fc");
            process.StartInfo.ArgumentList.Add("-b");
            process.StartInfo.ArgumentList.Add("-v");
            process.StartInfo.ArgumentList.Add("-f");
            process.StartInfo.ArgumentList.Add(backupPath);
            process.StartInfo.ArgumentList.Add(connection.Database ?? string.Empty);
            process.Start();
            process.WaitForExit();
        }
        catch (Exception ex)
        {
            _logger.LogError("Failed to backup Postgres database: {0}", ex.Message);
            // An empty string is returned instead of a path when the dump process cannot be
            // started. The exit code of pg_dump is not inspected.
            return string.Empty;
        }

        _logger.LogInformation("Successfully backed up postgres database");

        return backupPath;
    }

    public bool DatabaseExistsAsync(string connectionString)
    {
        var database = new NpgsqlConnectionStringBuilder(connectionString);
        var results = GetDatabases(connectionString);
        
        // Contains compares exactly and is case-sensitive, so "Sales" and "sales" are different
        // names.
        if (results.Result.Contains(database.Database))
            return true;
        return false;
    }
    public void RestoreDatabase(string connectionString, string restoreFrom, bool overrideExisting = false)
    {
        var database = new NpgsqlConnectionStringBuilder(connectionString);
        _logger.LogInformation("Restoring Postgres database {0} from {1}", database.Database, restoreFrom);

        try
        {
            using var process = new Process();
            process.StartInfo = new ProcessStartInfo
            {
                CreateNoWindow = true,
                FileName = "/usr/bin/pg_restore",
            };
            // --clean drops existing objects before they are recreated from the archive.
            process.StartInfo.ArgumentList.Add("--clean");
            process.StartInfo.ArgumentList.Add("-d");
            process.StartInfo.ArgumentList.Add(database.Database ?? string.Empty);
            process.StartInfo.ArgumentList.Add("-v");
            process.StartInfo.ArgumentList.Add(restoreFrom ?? string.Empty);
            process.Start();
            process.WaitForExit();
        }
        catch (Exception ex)
        {
            // Failures are logged and rethrown; pg_restore's exit code is not checked.
            _logger.LogError("Failed to restore Postgres database: {0}", ex.Message);
            throw;
        }
    }

    /// <summary>
    /// The connection string is ignored, so every database uses the temp directory.
    /// </summary>
    public string GetRestorePath(string connectionString) => Path.GetTempPath();

    private async Task<List<string>> GetDatabases(string connectionString)
    {
        // The system databases are filtered out, so checking for "postgres" or "template1" always
        // reports false.
        string[] ignore = new string[] { "postgres", "template0", "template1" };
        List<string> results = new List<string>();
        using (var dbConnection = new NpgsqlConnection(connectionString))
        {
            await dbConnection.OpenAsync();
            using (var cmd = new NpgsqlCommand("SELECT datname FROM pg_database;", dbConnection))
            {
                using (var reader = await cmd.ExecuteReaderAsync())
                {
                    while (await reader.ReadAsync())
                        if (!ignore.Contains(reader[0].ToString()))
                            results.Add(reader[0].ToString());
                }
            }
        }

        return results;
    }
}
