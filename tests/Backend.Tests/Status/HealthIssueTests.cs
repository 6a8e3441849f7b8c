/*
 * Runs the health settings and the disk-space issue against real PostgreSQL databases, made per
 * test under random names and dropped in finally. Each test builds a small service provider with
 * the multi-tenant database, the Postgres operations and HealthSettingsManager, then migrates. The
 * first test saves a disk threshold, drives the issue with DiskAt at 40 and then 0 percent, and
 * checks the status changes and that polling resumes after a restart. The second writes a tenants
 * file for two tenants whose customers differ in database notify percent. It then checks that each
 * tenant's loaded TenantDatabaseSize warning matches its own customer.
 */
using System.Text.Json;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;
using ProtectorNet;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Database.SQL;
using ProtectorNet.Health;
using ProtectorNet.Health.Abstract;
using ProtectorNet.Health.Issues;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.MultiTenant.Deployed;
using ProtectorNet.Native.Abstract;
using ProtectorNet.PanelChangeTracker;

namespace Backend.Tests.Status
{
    /// <summary>
    /// The server disk-space issue against its threshold setting, stored in a tenant database on the
    /// PostgreSQL server .ci/run starts (BACKEND_TEST_DB), as the health settings page stores it.
    /// </summary>
    public class HealthIssueTests
    {
        /// <summary>
        /// Only server and login come from here; each test sets its own Database on a builder over
        /// this string.
        /// </summary>
        private static readonly string Server = Environment.GetEnvironmentVariable("BACKEND_TEST_DB")
            ?? "Host=127.0.0.1;Port=5432;Username=postgres;Password=postgres";

        /// <summary>
        /// Satisfies the dependency without effect: nothing is marked, and no changes are ever
        /// pending.
        /// </summary>
        private sealed class NoPanelChanges : IPanelChangeTracker
        {
            public Task MarkAsChanged(Guid tenantId, ITrackablePartition partition) => Task.CompletedTask;
            public Task<bool> ChangesPending(Guid tenantId, int partitionId) => Task.FromResult(false);
            public Task ClearChanges(Guid tenantId, int customerId, int partitionId) => Task.CompletedTask;
        }

        /// <summary>The machine's disk, at the usage the test sets.</summary>
        private sealed class DiskAt : IServerStats
        {
            /// <summary>
            /// The test changes Percent between refreshes; GetDiskUsage returns whatever it holds
            /// at the time, and memory usage is always null.
            /// </summary>
            public decimal Percent;
            public Task<decimal> GetDiskUsage() => Task.FromResult(Percent);
            public Task<MemoryInfo?> GetMemoryUsage() => Task.FromResult<MemoryInfo?>(null);
        }

        [Fact]
        public async Task DiskSpaceIssueIsRaisedOverItsThresholdAndClearedUnderIt()
        {
            // Twelve hex characters of a new GUID make the database name unique per run.
            var name = "backend_test_" + Guid.NewGuid().ToString("N")[..12];
            var config = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
            {
                ["ConnectionStrings:MainDatabaseContext"] = new NpgsqlConnectionStringBuilder(Server) { Database = name }.ToString()
            }).Build();
            try
            {
                // The provider is disposed when the try block ends, before finally drops the
                // database it used.
                using var sp = new ServiceCollection()
                    .AddLogging()
                    .AddSingleton<IConfiguration>(config)
                    .AddSingleton(new WebServerOptions { DatabaseProvider = DatabaseProviderType.Postgre })
                    .AddSingleton(new SystemManagerOptions())
                    .AddSingleton<IPanelChangeTracker, NoPanelChanges>()
                    .AddSingleton<IMultiTenantConfigurationManager, MultiTenantConfigurationManager>()
                    .Configure<SSPMultiTenantSettings>(config)
                    .AddMultiTenantDatabase()
                    .AddPostgresDatabaseOperations()
                    .AddSingleton<IHealthSettingsManager, HealthSettingsManager>()
                    .BuildServiceProvider();
                // The schema must exist before the settings manager loads or saves the tenant's
                // rows.
                await sp.GetRequiredService<IDatabaseMigrator>().PerformMigration(Guid.Empty);
                var settings = sp.GetRequiredService<IHealthSettingsManager>();
                await settings.LoadTenant(Guid.Empty);
                // Warning at 1 percent, critical at 95, and a 200 ms interval. The second
                // LoadTenant reads the saved row back.
                await settings.UpdateSettings(Guid.Empty, new ProtectorNet.Db.HealthSettings { Id = HealthIssueType.ServerLowDiskSpace, Enabled = true, WarningValue = 1, CriticalValue = 95, Interval = TimeSpan.FromMilliseconds(200) });
                await settings.LoadTenant(Guid.Empty);

                // 40 lies between 1 and 95, giving Warning; 0 lies under 1, giving Healthy.
                var disk = new DiskAt { Percent = 40 };
                var issue = new ServerDiskSpace(sp, disk, Guid.Empty);
                var changes = new List<HealthIssueChangedEventArgs>();
                issue.Changed += (_, e) => changes.Add(e);

                await issue.RefreshAsync();
                Assert.Equal(HealthStatus.Warning, issue.Status);
                disk.Percent = 0;
                await issue.RefreshAsync();

                Assert.Equal(HealthStatus.Healthy, issue.Status);
                // The first change goes from no status to Warning, the second from Warning to
                // Healthy; the reported value is the usage as a string.
                Assert.Equal(new HealthStatus?[] { null, HealthStatus.Warning }, changes.Select(e => e.OldStatus));
                Assert.Equal("40", changes[0].Value);

                // Stopped and started again, the issue polls again on its interval.
                await issue.StartAsync();
                await issue.StopAsync();
                // LastCheck is taken after the restart, and the one-second wait spans several 200
                // ms intervals, so a different value afterwards shows that polling resumed.
                await issue.StartAsync();
                var checkedBefore = issue.LastCheck;
                await Task.Delay(1000);
                await issue.StopAsync();
                Assert.NotNull(issue.LastCheck);
                Assert.NotEqual(checkedBefore, issue.LastCheck);
                issue.Dispose();
            }
            finally
            {
                // Pooled connections are released, and the drop runs from the postgres database,
                // since PostgreSQL cannot drop the database a session is connected to; FORCE ends
                // any remaining sessions.
                NpgsqlConnection.ClearAllPools();
                await using var conn = new NpgsqlConnection(new NpgsqlConnectionStringBuilder(Server) { Database = "postgres" }.ToString());
                await conn.OpenAsync();
                await using var drop = new NpgsqlCommand($"DROP DATABASE IF EXISTS \"{name}\" WITH (FORCE)", conn);
                await drop.ExecuteNonQueryAsync();
            }
        }

        /// <summary>
        /// Two tenants without saved rows, loaded one after another as the web server's start loads them, each keep the
        /// database-size threshold their own customer gives.
        /// </summary>
        [Fact]
        public async Task EachTenantLoadedKeepsTheDefaultsOfItsOwnCustomer()
        {
            var name = "backend_test_" + Guid.NewGuid().ToString("N")[..12];
            // The percent also names each tenant's database and endpoint, so the two tenants never
            // share a database.
            var tenants = new[] { (Id: Guid.NewGuid(), Percent: 60), (Id: Guid.NewGuid(), Percent: 70) };
            var file = Path.Combine(Path.GetTempPath(), name + ".json");
            // Each tenant entry carries Id, Name, Enabled, EndPoints and a connection string to
            // its own database.
            File.WriteAllText(file, JsonSerializer.Serialize(tenants.Select(t => new { t.Id, Name = $"t{t.Percent}", Enabled = true, EndPoints = new[] { $"t{t.Percent}" },
                ConnectionString = new NpgsqlConnectionStringBuilder(Server) { Database = $"{name}_{t.Percent}" }.ToString() })));
            var config = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?> { ["MultiTenantMode"] = "true", ["TenantsFile"] = file }).Build();
            try
            {
                using var sp = new ServiceCollection()
                    .AddLogging()
                    .AddSingleton<IConfiguration>(config)
                    .AddSingleton(new WebServerOptions { DatabaseProvider = DatabaseProviderType.Postgre })
                    .AddSingleton(new SystemManagerOptions())
                    .AddSingleton<IPanelChangeTracker, NoPanelChanges>()
                    .AddSingleton<IMultiTenantConfigurationManager, MultiTenantConfigurationManager>()
                    .Configure<SSPMultiTenantSettings>(config)
                    .AddMultiTenantDatabase()
                    .AddPostgresDatabaseOperations()
                    .AddSingleton<IHealthSettingsManager, HealthSettingsManager>()
                    .BuildServiceProvider();
                // Each tenant is migrated and given one customer with its own
                // DatabaseNotifyPercent; no health settings rows are saved.
                foreach (var t in tenants)
                {
                    await sp.GetRequiredService<IDatabaseMigrator>().PerformMigration(t.Id);
                    using var db = await sp.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(t.Id);
                    db.Customers.Add(new ProtectorNet.Db.Customer { Name = "Customer", ServerAddress = "127.0.0.1", DatabaseNotifyPercent = t.Percent });
                    await db.SaveChangesAsync();
                }
                var settings = sp.GetRequiredService<IHealthSettingsManager>();
                // The tenants are loaded one after another, so a second load that overwrote the
                // first would show up below.
                foreach (var t in tenants)
                    await settings.LoadTenant(t.Id);

                foreach (var t in tenants)
                {
                    // Tenant 60 must report 60 and tenant 70 must report 70.
                    Assert.True(settings.TryGetSettings(t.Id, HealthIssueType.TenantDatabaseSize, out var size));
                    Assert.Equal(t.Percent, size.WarningValue);
                }
            }
            finally
            {
                NpgsqlConnection.ClearAllPools();
                await using var conn = new NpgsqlConnection(new NpgsqlConnectionStringBuilder(Server) { Database = "postgres" }.ToString());
                await conn.OpenAsync();
                // Both tenant databases are dropped and the tenants file is deleted, even when an
                // assertion failed.
                foreach (var t in tenants)
                {
                    await using var drop = new NpgsqlCommand($"DROP DATABASE IF EXISTS \"{name}_{t.Percent}\" WITH (FORCE)", conn);
                    await drop.ExecuteNonQueryAsync();
                }
                File.Delete(file);
            }
        }
    }
}
