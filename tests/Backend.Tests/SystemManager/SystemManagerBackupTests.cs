/*
 * Backs up and restores a real PostgreSQL database through the System Manager's HTTP API. Each
 * test drops and recreates a database with one row in doors and registers WebServerOptions naming
 * it in its SystemManagerHost. It then saves backup settings for a fresh output folder and asks
 * for a backup. The tests restore by listed name and expect refusal of a path outside the output
 * folder, of an archive with one photo byte flipped and of a half upload. The last test waits for
 * the daily schedule to write a file.
 */
using System.Net;
using System.Net.Http.Json;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Npgsql;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Config.Common;

namespace Backend.Tests.SystemManager
{
    /// <summary>
    /// A backup of the tenant's database through 070 and the real pg_dump, and its restore through
    /// pg_restore, on the PostgreSQL server .ci/run starts (BACKEND_TEST_DB) in a database of its own.
    /// </summary>
    [Collection("System Manager services")]
    public class SystemManagerBackupTests
    {
        /// <summary>
        /// The Database in this string is never used as it stands: every use replaces it with the
        /// database in hand.
        /// </summary>
        private static readonly string Server = Environment.GetEnvironmentVariable("BACKEND_TEST_DB")
            ?? "Host=127.0.0.1;Port=5432;Username=postgres;Password=postgres";

        /// <summary>
        /// Each statement opens its own connection to the named database and closes it on return.
        /// </summary>
        private static async Task Sql(string database, string sql)
        {
            await using var connection = new NpgsqlConnection(new NpgsqlConnectionStringBuilder(Server) { Database = database }.ToString());
            await connection.OpenAsync();
            await new NpgsqlCommand(sql, connection).ExecuteNonQueryAsync();
        }

        /// <summary>
        /// A database with one door, as the web server's settings name it.
        /// </summary>
        private static async Task<WebServerOptions> Database(string database)
        {
            // DROP and CREATE go through the postgres database, since PostgreSQL cannot drop the
            // database a session is connected to; FORCE ends any session still left on it.
            await Sql("postgres", $"DROP DATABASE IF EXISTS {database} WITH (FORCE)");
            await Sql("postgres", $"CREATE DATABASE {database}");
            await Sql(database, "CREATE TABLE doors (name text); INSERT INTO doors VALUES ('front')");

            // pg_dump and pg_restore take the server and the user from their environment, as the
            // appliance's service gives them.
            var server = new NpgsqlConnectionStringBuilder(Server);
            // Environment variables are process-wide, so later tests' hosts see them too.
            Environment.SetEnvironmentVariable("PGHOST", server.Host);
            Environment.SetEnvironmentVariable("PGPORT", server.Port.ToString());
            Environment.SetEnvironmentVariable("PGUSER", server.Username);
            Environment.SetEnvironmentVariable("PGPASSWORD", server.Password);

            return new WebServerOptions
            {
                DatabaseProvider = DatabaseProviderType.Postgre,
                ConnectionString = new NpgsqlConnectionStringBuilder(Server) { Database = database }.ToString()
            };
        }

        /// <summary>
        /// SelectedTime is the sortable "s" form of the time, or empty when none is given.
        /// BackupDatabase and CompressBackup are always true, and the photo flag is bool.ToString's
        /// True or False.
        /// </summary>
        private static Task<HttpResponseMessage> SaveSettings(HttpClient client, string output, string interval, DateTime? time = null, bool photos = false) =>
            client.PostAsync("/api/BackupSettings", new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["OutputFolder"] = output,
                ["BackupInterval"] = interval,
                ["SelectedTime"] = time?.ToString("s") ?? "",
                ["BackupDatabase"] = "true",
                ["BackupUserProfilePictures"] = photos.ToString(),
                ["CompressBackup"] = "true",
            }));

        [Fact]
        public async Task BacksUpTheDatabaseAndRestoresIt()
        {
            const string database = "sysman_backup_test";
            var options = await Database(database);
            using var host = new SystemManagerHost { Services = services => services.AddSingleton(options) };
            using var client = await host.SignedIn();
            var output = Directory.CreateTempSubdirectory("sysman-backups").FullName;
            // Calls already logged are counted, so the stop and start check reads only the calls
            // that this restore causes.
            var before = host.ToolCalls().Length;
            // The user profile picture folder of the installed layout, created if missing, holds a
            // photo with a fresh name so that no other file is confused with it.
            var photos = Directory.CreateDirectory(new DeployedPathLocator().GetUploadPath(null, UploadType.UserProfilePicture)).FullName;
            var photo = Path.Combine(photos, $"{Guid.NewGuid()}.jpg");
            await File.WriteAllBytesAsync(photo, [0xFF, 0xD8, 0xFF]);

            // With the interval Disabled no scheduled backup runs, so the hand-started one is the
            // only backup file in the folder.
            Assert.Equal(HttpStatusCode.OK, (await SaveSettings(client, output, "Disabled", photos: true)).StatusCode);
            Assert.Equal(HttpStatusCode.OK, (await client.PostAsync("/api/BackupSettings/DoBackup", null)).StatusCode);
            // A copy the administrator named by hand is not one of the scheduled backups.
            await File.WriteAllBytesAsync(Path.Combine(output, "copy_before-upgrade.prbak"), [0]);

            var files = JObject.Parse(await client.GetStringAsync("/api/AvailableBackupFiles"));
            // Single proves the hand-named copy is left out of the list.
            var file = (string)Assert.Single(files["files"])["name"];

            // The row and the photo are removed so that only the restore can bring them back.
            await Sql(database, "DELETE FROM doors");
            File.Delete(photo);
            // A backup kept outside the backup folder is not restored by its path.
            var elsewhere = Path.Combine(Directory.CreateTempSubdirectory("sysman-elsewhere").FullName, "moved.prbak");
            File.Copy(Path.Combine(output, file), elsewhere);
            Assert.NotEqual(HttpStatusCode.OK, (await client.PostAsJsonAsync("/api/RestoreDBFromLocalFile", new { FileName = elsewhere })).StatusCode);
            // The name as listed, with no folder, is accepted.
            var restore = await client.PostAsJsonAsync("/api/RestoreDBFromLocalFile", new { FileName = file });
            Assert.Equal(HttpStatusCode.OK, restore.StatusCode);

            await using var connection = new NpgsqlConnection(options.ConnectionString);
            await connection.OpenAsync();
            Assert.Equal("front", await new NpgsqlCommand("SELECT name FROM doors", connection).ExecuteScalarAsync());
            // The user's photo comes back with the database.
            Assert.True(File.Exists(photo));
            // The web server is stopped for the restore and started again.
            Assert.True(await host.WebServerStoppedAndStartedSince(before));
        }

        [Fact]
        public async Task RefusesToRestoreABackupWhosePhotoWasCorrupted()
        {
            // Each test uses its own database name, so one test's drop does not hit another test's
            // database.
            var options = await Database("sysman_crc_test");
            using var host = new SystemManagerHost { Services = services => services.AddSingleton(options) };
            using var client = await host.SignedIn();
            var output = Directory.CreateTempSubdirectory("sysman-backups").FullName;
            var photos = Directory.CreateDirectory(new DeployedPathLocator().GetUploadPath(null, UploadType.UserProfilePicture)).FullName;
            // Random bytes do not deflate, so the archive holds them as they are.
            var content = System.Security.Cryptography.RandomNumberGenerator.GetBytes(512);
            await File.WriteAllBytesAsync(Path.Combine(photos, $"{Guid.NewGuid()}.jpg"), content);
            await SaveSettings(client, output, "Disabled", photos: true);
            await client.PostAsync("/api/BackupSettings/DoBackup", null);
            var file = Assert.Single(Directory.GetFiles(output, "*.prbak"));
            var backup = await File.ReadAllBytesAsync(file);
            // IndexOf finds the first occurrence of the 512 photo bytes in the archive.
            var at = backup.AsSpan().IndexOf(content);
            Assert.True(at >= 0);
            // Offset 100 lies inside the 512 photo bytes. XOR with 0xFF inverts that byte, for
            // example 0x12 becomes 0xED, so the entry no longer matches its stored CRC-32.
            backup[at + 100] ^= 0xFF;
            await File.WriteAllBytesAsync(file, backup);

            var restore = await client.PostAsJsonAsync("/api/RestoreDBFromLocalFile", new { FileName = Path.GetFileName(file) });

            Assert.NotEqual(HttpStatusCode.OK, restore.StatusCode);
        }

        [Fact]
        public async Task RefusesATruncatedBackupUploadedForRestore()
        {
            const string database = "sysman_truncated_test";
            var options = await Database(database);
            using var host = new SystemManagerHost { Services = services => services.AddSingleton(options) };
            using var client = await host.SignedIn();
            var output = Directory.CreateTempSubdirectory("sysman-backups").FullName;
            // Tool calls are counted before the backup, so the later stop and start check skips
            // them.
            var before = host.ToolCalls().Length;
            await SaveSettings(client, output, "Disabled");
            await client.PostAsync("/api/BackupSettings/DoBackup", null);
            var backup = await File.ReadAllBytesAsync(Assert.Single(Directory.GetFiles(output, "*.prbak")));

            // Only the first half is uploaded, for example 5,000 bytes of a 10,000-byte backup, as
            // form field fileName named tenant.prbak.
            using var form = new MultipartFormDataContent { { new ByteArrayContent(backup[..(backup.Length / 2)]), "fileName", "tenant.prbak" } };
            var restore = await client.PostAsync("/api/RestoreDBFromRemoteFile", form);

            // The archive is rejected while being read as a zip, with that message in the body.
            Assert.Equal(HttpStatusCode.BadRequest, restore.StatusCode);
            Assert.Contains("Cannot read that as a ZipFile", await restore.Content.ReadAsStringAsync());
            await using var connection = new NpgsqlConnection(options.ConnectionString);
            await connection.OpenAsync();
            // The row is still there, so the half upload changed nothing in the database.
            Assert.Equal("front", await new NpgsqlCommand("SELECT name FROM doors", connection).ExecuteScalarAsync());
            // The web server stopped for the restore is started again.
            Assert.True(await host.WebServerStoppedAndStartedSince(before));
        }

        [Fact]
        public async Task RunsTheDailyBackupAtItsTime()
        {
            var options = await Database("sysman_schedule_test");
            using var host = new SystemManagerHost { Services = services => services.AddSingleton(options) };
            using var client = await host.SignedIn();
            var output = Directory.CreateTempSubdirectory("sysman-backups").FullName;

            // The daily time is three seconds ahead in local time. The loop below polls every 100
            // ms for at most 600 rounds, or 60 seconds, until a .prbak file appears.
            Assert.Equal(HttpStatusCode.OK, (await SaveSettings(client, output, "Daily", DateTime.Now.AddSeconds(3))).StatusCode);
            for (var i = 0; i < 600 && Directory.GetFiles(output, "*.prbak").Length == 0; i++)
                await Task.Delay(100);
            // The listing agrees: there is one scheduled backup file.
            Assert.Single(JObject.Parse(await client.GetStringAsync("/api/AvailableBackupFiles"))["files"]);
            // A monthly schedule whose time of day has passed today is kept.
            Assert.Equal(HttpStatusCode.OK, (await SaveSettings(client, output, "Monthly", DateTime.Today)).StatusCode);
            // No schedule again for the hosts started after this one, which read these settings at their start.
            await SaveSettings(client, output, "Disabled");
        }
    }
}
